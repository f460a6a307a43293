namespace GarreLor.App.Shared.Services;

/// <summary>
/// Why a text check did not complete; None marks no failure.
/// </summary>
public enum TextCheckFailure
{
    None,
    Cancelled,
    ClientTimeout,
    Transport,
    NonSuccessStatus,
    ServerDegraded,
    MalformedResponse,
    Unexpected,
}
