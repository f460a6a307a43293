namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Provider seam for audio (voice) advertising — one provider per distribution channel (website, Android, iOS), each wrapping that channel's own audio-ad API.
/// </summary>
public interface IAudioAdService
{
    /// <summary>The audio-ad network / provider identifier (e.g. "AdMobAudio").</summary>
    string ProviderName { get; }

    /// <summary>
    /// Gets an audio advertisement for the given placement.
    /// </summary>
    Task<AudioAd> GetAudioAdAsync(AdPlacement placement, CancellationToken ct = default);
}
