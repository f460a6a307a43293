namespace GarreLor.App.Shared.Services;

/// <summary>
/// No-op assistant voice platform capability for guest/fallback composition. Browser-backed voice uses the
/// JS host; native mobile via DI.
/// </summary>
public sealed class NoOpAssistantVoiceCapability : IAssistantVoiceCapability
{
    /// <summary>
    /// Reports permission as granted, so callers proceed without prompting for the microphone.
    /// </summary>
    public Task<bool> EnsureMicPermissionAsync() => Task.FromResult(true);
}
