/*
 * Forwards a fixed sample impression to an optional revenue-share reporter when an audio ad starts
 * playing. Playback start passes the ad's placement and the story id to ReportAsync. ReportAsync
 * asks ImpressionAttributionResolver whether to attribute the impression, and to which story, then
 * sends the payload. Nothing is sent without a reporter or when the resolver declines, and
 * reporter failures are logged rather than rethrown.
 */
using Microsoft.Extensions.Logging;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Audio;

/// <summary>
/// Sample audio viewability emulator.
/// </summary>
public sealed class SampleAudioImpressionTracker : IAudioAdImpressionTracker
{
    public const string NetworkName = "Sample";

    /// <summary>
    /// Null when no reporter is registered, which makes every report a no-op.
    /// </summary>
    private readonly IRevenueShareImpressionReporter? _reporter;
    private readonly ILogger<SampleAudioImpressionTracker> _logger;

    public SampleAudioImpressionTracker(
        ILogger<SampleAudioImpressionTracker> logger,
        IRevenueShareImpressionReporter? reporter = null)
    {
        _logger = logger;
        _reporter = reporter;
    }

    public string Network => NetworkName;

    public Task ReportPlaybackStartedAsync(AudioAd ad, int storyId, CancellationToken ct = default)
        => ReportAsync(storyId, ad.Placement, ct);

    public async Task ReportAsync(int storyId, AdPlacement placement, CancellationToken ct = default)
    {
        if (_reporter is not null &&
            ImpressionAttributionResolver.TryResolve(
                _logger,
                NetworkName,
                placement,
                storyId,
                out var resolvedStoryId,
                out var hasStoryContext))
        {
            // Any exception, cancellation included, is caught here and never reaches the caller.
            try
            {
                await _reporter.ReportAsync(new ImpressionPayload(
                    StoryId: resolvedStoryId,
                    Network: NetworkName,
                    Placement: placement,
                    RawNetworkPayload: "{\"sample\":true,\"surface\":\"audio\"}",
                    HasStoryContext: hasStoryContext), ct);
            }
            catch (Exception ex)
            {
                // Logs the story id as passed in, not the resolved one.
                _logger.LogWarning(ex,
                    "Sample audio impression report forwarding failed for placement {Placement} story {StoryId}.",
                    placement, storyId);
            }
        }
    }
}
