/*
 * Forwards one impression per call to an optional revenue-share reporter, tagged with the fixed
 * network name and a fixed JSON payload. A report is sent only when a reporter was injected and
 * ImpressionAttributionResolver.TryResolve succeeds. The resolver's out values, not the caller's
 * storyId, fill the payload.
 */
using Microsoft.Extensions.Logging;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Web;

/// <summary>
/// Forwards impression telemetry for sample web placements. Attribution is delegated to
/// <see cref="ImpressionAttributionResolver"/>; nothing is reported when it does not resolve.
/// Honors <see cref="IRevenueShareImpressionReporter"/>; no-op when one is not registered.
/// </summary>
public sealed class SampleWebImpressionTracker
{
    public const string NetworkName = "Sample";

    private readonly ILogger<SampleWebImpressionTracker> _logger;
    /// <summary>
    /// This is nullable because the constructor defaults it to null, so the tracker can still be
    /// built when no reporter is registered.
    /// </summary>
    private readonly IRevenueShareImpressionReporter? _reporter;

    public SampleWebImpressionTracker(
        ILogger<SampleWebImpressionTracker> logger,
        IRevenueShareImpressionReporter? reporter = null)
    {
        _logger = logger;
        _reporter = reporter;
    }

    public async Task ReportAsync(int storyId, AdPlacement placement, CancellationToken ct = default)
    {
        // The && short-circuits, so the resolver is not called at all when no reporter is
        // registered.
        if (_reporter is not null &&
            ImpressionAttributionResolver.TryResolve(_logger, NetworkName, placement, storyId,
                out var anonActivePeriodId, out var finishSuppressed))
        {
            try
            {
                await _reporter.ReportAsync(
                    new ImpressionPayload(
                        StoryId: anonActivePeriodId,
                        Network: NetworkName,
                        Placement: placement,
                        RawNetworkPayload: "{\"sample\":true}",
                        HasStoryContext: finishSuppressed),
                    ct);
            }
            catch (Exception ex)
            {
                // Any exception from the reporter, including cancellation through ct, is logged
                // here and swallowed, so ReportAsync still completes normally for the caller.
                _logger.LogWarning(
                    ex,
                    "Sample web impression report forwarding failed for placement {Placement} story {StoryId}.",
                    placement,
                    storyId);
            }
        }
    }
}
