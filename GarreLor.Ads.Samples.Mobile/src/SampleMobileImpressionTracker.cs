using Microsoft.Extensions.Logging;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Mobile;

/// <summary>
/// Forwards mobile sample markup impression reports to <see cref="IRevenueShareImpressionReporter"/>.
/// </summary>
public sealed class SampleMobileImpressionTracker
{
    /// <summary>The provider label used when this tracker forwards to the revenue-share reporter.</summary>
    public const string NetworkName = "Sample";

    private readonly IRevenueShareImpressionReporter? _reporter;
    private readonly ILogger<SampleMobileImpressionTracker> _logger;

    /// <summary>Initialises a new instance of <see cref="SampleMobileImpressionTracker"/>.</summary>
    public SampleMobileImpressionTracker(ILogger<SampleMobileImpressionTracker> logger, IRevenueShareImpressionReporter? reporter = null)
    {
        _logger = logger;
        _reporter = reporter;
    }

    /// <summary>
    /// Records an impression for the given sample creative and, when a revenue-share reporter is registered
    /// and story context is available, forwards a summary to it.
    /// </summary>
    /// <param name="storyId">The current story id when known; <c>0</c> when unknown.</param>
    /// <param name="placement">The ad slot.</param>
    /// <param name="ct">Cancellation.</param>
    public async Task ReportAsync(int storyId, AdPlacement placement, CancellationToken ct = default)
    {
        // Nothing is forwarded without a reporter or when the resolver rejects attribution; the
        // resolver may replace storyId and reports whether story context exists.
        if (_reporter is not null && ImpressionAttributionResolver.TryResolve(_logger, NetworkName, placement, storyId, out var resolvedStoryId, out var hasStoryContext))
        {
            try
            {
                // The payload metadata is a fixed JSON marker flagging the impression as a mobile
                // sample, and no network or unit identifiers are sent.
                await _reporter.ReportAsync(
                    new ImpressionPayload(
                        resolvedStoryId,
                        NetworkName,
                        placement,
                        "{\"sample\":true,\"surface\":\"mobile\"}",
                        HasStoryContext: hasStoryContext),
                    ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Forwarding failures are logged and swallowed so impression reporting never
                // faults the caller. The logged story id is the one passed in, not the resolved
                // one.
                _logger.LogWarning(
                    ex,
                    "Sample mobile impression report forwarding failed for placement {Placement} story {StoryId}.",
                    placement,
                    storyId);
            }
        }
    }
}
