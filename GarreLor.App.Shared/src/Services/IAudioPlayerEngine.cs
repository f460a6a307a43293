namespace GarreLor.App.Shared.Services;

/// <summary>
/// Playback position reported by an <see cref="IAudioPlayerEngine" />.
/// </summary>
public readonly record struct AudioEnginePosition(double PositionSeconds, double DurationSeconds);

/// <summary>
/// One segment of a multi-part audio track.
/// </summary>
public sealed record AudioEngineSegment(string Url, double DurationSeconds);

/// <summary>
/// A track handed to the audio engine, with the metadata shown by the
/// platform's media controls.
/// </summary>
public sealed record AudioEngineTrack(
    string Url,
    string? Title,
    string? Artist,
    string? ArtworkUrl,
    double? DurationSeconds,
    IReadOnlyList<AudioEngineSegment>? Segments = null);

/// <summary>
/// Contract for the per-platform native audio player.
/// </summary>
public interface IAudioPlayerEngine
{
    /// <summary>
    /// True when the engine is actually playing audio on the device.
    /// </summary>
    bool IsPlaying { get; }

    /// <summary>
    /// Engine's current playback clock in seconds.
    /// </summary>
    double CurrentTimeSeconds { get; }

    /// <summary>
    /// Total length of the loaded track in seconds; 0 before it is known.
    /// </summary>
    double DurationSeconds { get; }

    /// <summary>
    /// Raised while the engine is playing and on status transitions so
    /// consumers can track the position without polling.
    /// </summary>
    event EventHandler<AudioEnginePosition>? PositionChanged;

    /// <summary>
    /// Loads the given URL and begins playback.
    /// </summary>
    Task PlayAsync(string url, string? contentType = null);

    /// <summary>Pauses the engine without resetting the loaded item.</summary>
    Task PauseAsync();

    /// <summary>
    /// Resumes a paused engine from its current position. Returns
    /// <see langword="false"/> when the engine has no item loaded or the
    /// resume failed.
    /// </summary>
    Task<bool> ResumeAsync();

    /// <summary>
    /// Seeks to the given second.
    /// </summary>
    Task SeekAsync(double seconds);

    /// <summary>
    /// Sets the playback rate (1.0x normal, 1.5x sped-up, 0.5x
    /// slowed).
    /// </summary>
    Task SetPlaybackRateAsync(double rate);

    /// <summary>
    /// Stops the engine and releases the loaded item.
    /// </summary>
    Task StopAsync();
}
