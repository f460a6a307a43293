namespace GarreLor.App.Shared.Services;

public interface IAssistantVoiceCapability
{
    /// <summary>
    /// Unlike most async members here, this takes no cancellation token.
    /// </summary>
    Task<bool> EnsureMicPermissionAsync();
}
