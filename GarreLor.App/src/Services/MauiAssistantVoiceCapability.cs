using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI-platform implementation of <see cref="IAssistantVoiceCapability"/>,
/// backed by <c>Microsoft.Maui.ApplicationModel.Permissions</c>, which routes
/// the per-platform native microphone permission prompt.
/// </summary>
public sealed class MauiAssistantVoiceCapability : IAssistantVoiceCapability
{
    private readonly ILogger<MauiAssistantVoiceCapability> _logger;

    public MauiAssistantVoiceCapability(ILogger<MauiAssistantVoiceCapability> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<bool> EnsureMicPermissionAsync()
    {
        try
        {
            // A status other than Granted, such as Denied or Restricted, maps to false.
            var status = await Permissions.RequestAsync<Permissions.Microphone>();
            return status == PermissionStatus.Granted;
        }
        catch (PermissionException ex)
        {
            // The capability isn't declared for this platform — return false
            // rather than escalating.
            _logger.LogError(ex,
                "Assistant voice mode: microphone permission could not be requested (capability likely not declared for this platform) — falling back to chat mode.");
            return false;
        }
    }
}
