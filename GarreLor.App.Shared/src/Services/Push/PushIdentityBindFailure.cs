namespace GarreLor.App.Shared.Services.Push;

/// <summary>
/// None is the zero value, so a default bind result reports no failure and counts as success.
/// </summary>
public enum PushIdentityBindFailure
{
    None,
    IdentificationSkipped,
    IdentificationError,
    TokenRetryable,
    TokenIdentityMismatch,
}
