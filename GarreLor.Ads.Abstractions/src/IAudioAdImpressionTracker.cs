namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Reports audio-ad impressions once playback has actually started.
/// </summary>
public interface IAudioAdImpressionTracker
{
    /// <summary>The ad network the reported impressions are attributed to.</summary>
    string Network { get; }

    /// <summary>Reports that playback of <paramref name="ad"/> started while listening to the given story.</summary>
    Task ReportPlaybackStartedAsync(AudioAd ad, int storyId, CancellationToken ct = default);
}
