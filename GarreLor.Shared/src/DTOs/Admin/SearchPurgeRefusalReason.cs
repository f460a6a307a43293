namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// Why an orphan purge was refused; None when it was not refused.
/// </summary>
public enum SearchPurgeRefusalReason
{
    None,
    EmptyKeepSet,
    ImplausiblySmall,
}
