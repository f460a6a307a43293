namespace GarreLor.App.Shared.Services;

/// <summary>
/// The audio player's engine: loads and plays a track and reports position, play state,
/// track end, errors and the media controls' next/previous requests.
/// </summary>
public interface IAudioEngine
{
    event Action<AudioEnginePosition>? PositionChanged;
    event Action<bool>? PlayStateChanged;
    event Action? TrackEnded;
    event Action? Errored;
    event Action? NextRequested;
    event Action? PreviousRequested;
    Task LoadAsync(AudioEngineTrack track);
    Task PlayAsync();
    Task PauseAsync();
    Task SeekAsync(double seconds);
    Task StopAsync();
    void SetSkipAvailability(bool hasPrevious, bool hasNext);
}
