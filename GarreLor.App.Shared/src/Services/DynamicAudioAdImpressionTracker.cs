/*
 * Forwards each audio sponsored-block playback-start report to the impression tracker for the
 * network stamped on the ad, resolving that tracker from the service provider on every call.
 * Network describes the currently configured provider, taken from the cached board or the
 * constructor fallback. Routing instead follows the ad's own stamp, so an ad keeps its attribution
 * even if the board changes between serving and reporting.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Samples.Audio;
using GarreLor.Ads.Vast.Audio;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Routes audio sponsored-block impressions to the tracker of the network that served the ad.
/// </summary>
public sealed class DynamicAudioAdImpressionTracker : IAudioAdImpressionTracker
{
    private readonly IServiceProvider _services;
    private readonly IAdsRuntimeConfigState _state;
    private readonly ILogger<DynamicAudioAdImpressionTracker> _logger;
    private readonly string _configuredFallback;

    public DynamicAudioAdImpressionTracker(
        IServiceProvider services,
        IAdsRuntimeConfigState state,
        ILogger<DynamicAudioAdImpressionTracker> logger,
        string configuredFallback)
    {
        _services = services;
        _state = state;
        _logger = logger;
        // A blank fallback becomes "Samples", so Network always has a name to compare.
        _configuredFallback = string.IsNullOrWhiteSpace(configuredFallback) ? "Samples" : configuredFallback;
    }

    /// <summary>
    /// Reads Current without loading it. Only a case-insensitive "Vast" reports "Vast"; every other
    /// value, including "Samples" or an unloaded board with a non-Vast fallback, reports "Sample".
    /// </summary>
    public string Network => string.Equals(_state.Current?.AudioProvider ?? _configuredFallback, "Vast", StringComparison.OrdinalIgnoreCase)
        ? "Vast"
        : "Sample";

    public Task ReportPlaybackStartedAsync(AudioAd ad, int storyId, CancellationToken ct = default)
    {
        var tracker = ResolveForAd(ad);
        // An unrecognised stamp yields no tracker, so the report completes without sending
        // anything.
        if (tracker is null)
        {
            return Task.CompletedTask;
        }

        return tracker.ReportPlaybackStartedAsync(ad, storyId, ct);
    }

    private IAudioAdImpressionTracker? ResolveForAd(AudioAd ad)
    {
        var network = ad.Network;
        if (string.Equals(network, "Vast", StringComparison.OrdinalIgnoreCase))
        {
            return _services.GetRequiredService<VastAudioImpressionTracker>();
        }

        if (string.Equals(network, "Sample", StringComparison.OrdinalIgnoreCase))
        {
            return _services.GetRequiredService<SampleAudioImpressionTracker>();
        }

        _logger.LogWarning(
            "Audio ad for {Placement} carries no recognisable network stamp ('{Network}') — dropping the impression rather than attributing it to a guess.",
            ad.Placement,
            network ?? "(null)");
        return null;
    }
}
