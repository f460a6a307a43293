namespace GarreLor.Shared.DTOs;

/// <summary>
/// Outcome of one external processor's lookup for a personal-data export: the data was fetched,
/// the processor holds nothing for the user, or the lookup was unavailable (failed or timed out,
/// see <see cref="GarreLor.Shared.Configuration.ExternalProcessorDsarOptions"/>).
/// </summary>
public enum ExternalProcessorDsarStatus
{
    Ok,
    NotFound,
    Unavailable,
}
