using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Vast.Audio;

/// <summary>
/// VAST audio impression tracker. On playback start it fires the ad's VAST
/// <c>&lt;Impression&gt;</c> beacons, then forwards to the optional
/// <c>IRevenueShareImpressionReporter</c> so Revenue Share attributes to this same impression.
/// </summary>
/// <remarks>
/// Each attribution signal stays a separate parameter (independent
/// <c>HasStoryContext</c> attribution check).
/// </remarks>
public sealed class VastAudioImpressionTracker : IAudioAdImpressionTracker
{
    /// <summary>Network name recorded against Revenue Share impressions.</summary>
    public const string NetworkName = "Vast";

    /// <summary>
    /// Name of the <see cref="HttpClient"/> registered for VAST impression beacons, kept
    /// separate from the <see cref="VastAudioAdService"/> fetch client.
    /// </summary>
    public const string BeaconHttpClientName = "VastAudioImpressionBeacons";

    private readonly HttpClient _http;
    private readonly IRevenueShareImpressionReporter? _reporter;
    private readonly ILogger<VastAudioImpressionTracker> _logger;

    /// <summary>
    /// The reporter defaults to null when the host registers none, and impressions are then only
    /// beaconed.
    /// </summary>
    public VastAudioImpressionTracker(
        HttpClient http,
        ILogger<VastAudioImpressionTracker> logger,
        IRevenueShareImpressionReporter? reporter = null)
    {
        _http = http;
        _logger = logger;
        _reporter = reporter;
    }

    /// <inheritdoc />
    public string Network => NetworkName;

    /// <inheritdoc />
    public async Task ReportPlaybackStartedAsync(
        AudioAd ad, int storyId, CancellationToken ct = default)
    {
        // Beacon failures are caught inside, so revenue-share forwarding always runs after the
        // beacons, even when every pixel failed.
        await FireImpressionBeaconsAsync(ad, ct);

        await ReportAsync(storyId, ad.Placement, rawNetworkPayload: null, ct);
    }

    /// <inheritdoc />
    public async Task ReportAsync(
        int storyId,
        AdPlacement placement,
        string? rawNetworkPayload = null,
        CancellationToken ct = default)
    {
        // Nothing is forwarded when no reporter is registered or the resolver declines to
        // attribute this placement and story.
        if (_reporter is not null &&
            ImpressionAttributionResolver.TryResolve(_logger, NetworkName, placement, storyId, out int? storyIdToReport, out bool hasStoryContext))
        {
            // Network-agnostic forwarding; persistence is up to the host's
            // IRevenueShareImpressionReporter implementation.
            try
            {
                // Revenue, currency, original revenue and external impression id stay null because nothing in the VAST
                // response fills them.
                await _reporter.ReportAsync(
                    new ImpressionPayload(
                        StoryId: storyIdToReport,
                        Network: NetworkName,
                        Placement: placement,
                        RawNetworkPayload: rawNetworkPayload,
                        RevenueMicros: null,
                        OriginalCurrencyCode: null,
                        OriginalRevenueMicros: null,
                        ExternalImpressionId: null,
                        HasStoryContext: hasStoryContext),
                    ct);
            }
            catch (Exception ex)
            {
                // Best-effort forwarding — a host-side failure must not break playback.
                _logger.LogWarning(ex,
                    "VAST audio impression report forwarding failed for placement {Placement} story {StoryId}.",
                    placement,
                    storyId);
            }
        }
    }

    /// <summary>
    /// Fires every non-blank VAST <c>&lt;Impression&gt;</c> URL of the ad once per call.
    /// </summary>
    private async Task FireImpressionBeaconsAsync(AudioAd ad, CancellationToken ct)
    {
        // An ad with no impression list, such as one whose VAST held no Impression elements, fires
        // no beacons.
        if (ad.ImpressionUrls is null || ad.ImpressionUrls.Count == 0)
        {
            return;
        }

        // Beacons are sent one after another. A URL repeated in the list is requested once per
        // occurrence.
        foreach (string beaconUrl in ad.ImpressionUrls)
        {
            if (string.IsNullOrWhiteSpace(beaconUrl))
            {
                continue;
            }

            try
            {
                // ResponseHeadersRead so the body is never buffered.
                using HttpResponseMessage response = await _http.GetAsync(beaconUrl, HttpCompletionOption.ResponseHeadersRead, ct);
                // A non-success status is only logged; the loop continues with the next beacon.
                if (!response.IsSuccessStatusCode)
                {
                    // Impression beacons are best-effort; a failed pixel should not block
                    // playback, but the warning signals an ad-tech-side outage.
                    _logger.LogWarning(
                        "VAST audio impression beacon returned {Status} for {Placement}.",
                        (int)response.StatusCode,
                        ad.Placement);
                }
            }
            catch (Exception ex)
            {
                // Per-beacon failure: must not abort the rest of the impression set or
                // disrupt playback itself.
                _logger.LogWarning(ex, "VAST audio impression beacon failed for {Placement}.", ad.Placement);
            }
        }
    }
}
