namespace GarreLor.App.Shared.Services;

/// <summary>
/// Holds only one resume state, since GetAsync and ClearAsync take no key.
/// </summary>
public interface IAudioResumeStore
{
    Task SaveAsync(AudioResumeState state);
    Task<AudioResumeState?> GetAsync();
    Task ClearAsync();
}
