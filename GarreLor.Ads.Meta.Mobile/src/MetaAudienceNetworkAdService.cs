/*
 * Serves Meta Audience Network banner and interstitial ads through an optional platform bridge.
 * Each request checks that the bridge exists and is available, then waits on an init gate. The
 * gate calls the bridge's InitializeAsync with the configured app id and test mode. The request
 * then maps the placement to a network id and loads the ad. A failure at any step returns null
 * instead of throwing. When both a bridge and an impression reporter are supplied, impressions
 * raised by the bridge are resolved to a story and forwarded. Dispose removes that subscription
 * and disposes the gate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Meta.Mobile;

public sealed class MetaAudienceNetworkAdService : IDisplayAdService, IDisposable
{
    public const string NetworkName = "Meta";

    private readonly MetaAudienceNetworkOptions _options;
    private readonly IMetaAudienceNetworkBridge? _bridge;
    private readonly IRevenueShareImpressionReporter? _impressionReporter;
    private readonly ILogger<MetaAudienceNetworkAdService> _logger;
    private readonly MobileSdkInitGate? _initGate;

    public MetaAudienceNetworkAdService(
        IOptions<MetaAudienceNetworkOptions> options,
        ILogger<MetaAudienceNetworkAdService> logger,
        IMetaAudienceNetworkBridge? bridge = null,
        IRevenueShareImpressionReporter? impressionReporter = null)
    {
        _options = options.Value;
        _bridge = bridge;
        _impressionReporter = impressionReporter;
        _logger = logger;

        // The handler is attached only when there is somewhere to forward impressions, and Dispose
        // tests the same pair so its unsubscribe matches exactly this subscription.
        if (_bridge is not null && _impressionReporter is not null)
        {
            _bridge.ImpressionReported += OnBridgeImpressionReported;
        }

        if (_bridge is not null)
        {
            // The gate turns the bridge's bool result into an init outcome. It is built only when
            // a bridge exists, so without one EnsureInitializedAsync always reports false.
            _initGate = new MobileSdkInitGate(
                sdkName: "Meta Audience Network",
                async ct => await _bridge.InitializeAsync(_options.AppId, _options.TestMode, ct)
                    ? MobileSdkInitOutcome.Succeeded
                    : MobileSdkInitOutcome.Failed,
                _logger,
                giveUpHint:
                    "The bridge logs the underlying cause; the usual ones are an app id the Audience " +
                    "Network does not recognise and a device Meta's SDK considers unsupported.",
                3);
        }
    }

    public string ProviderName => "Meta Audience Network";

    public void Dispose()
    {
        if (_bridge is not null && _impressionReporter is not null)
        {
            _bridge.ImpressionReported -= OnBridgeImpressionReported;
        }

        _initGate?.Dispose();
    }

    // Async void is the standard EventHandler<T> signature; failures are caught and logged below.
    private async void OnBridgeImpressionReported(object? sender, MobileImpressionEventArgs args)
    {
        // This is a defensive check, since the handler is attached only when a reporter exists.
        if (_impressionReporter is null)
        {
            return;
        }

        try
        {
            // If the placement and story id cannot be resolved, the impression is dropped without
            // a report. On success, the numeric story id and the story-context flag go into the
            // payload.
            if (!ImpressionAttributionResolver.TryResolve(
                    _logger, NetworkName, args.Placement, args.StoryId, out var numericStoryId, out var hasStoryContext))
            {
                return;
            }

            await _impressionReporter.ReportAsync(new ImpressionPayload(
                StoryId: numericStoryId,
                Network: NetworkName,
                Placement: args.Placement,
                RawNetworkPayload: args.RawNetworkPayload,
                ExternalImpressionId: args.ImpressionId,
                HasStoryContext: hasStoryContext));
        }
        catch (Exception ex)
        {
            // Catching everything matters here, because an exception escaping an async void
            // handler would not reach the code that raised the event.
            _logger.LogWarning(ex,
                "Meta impression report forwarding failed for placement {Placement} story {StoryId}.",
                args.Placement, args.StoryId);
        }
    }

    public async Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        // A missing or unavailable bridge is a no-fill, decided before any init attempt is made.
        if (_bridge is null || !_bridge.IsAvailable)
        {
            return null;
        }

        // Init is awaited on every request. A false result means no-fill, and the bridge's load
        // method is never called.
        if (!await EnsureInitializedAsync(ct))
        {
            _logger.LogDebug(
                "Meta no-fill for banner {Placement}: the Audience Network SDK is not initialised. " +
                "Not round-tripping a request into a dead SDK — see the init-failure log / Sentry issue for the cause.",
                placement);
            return null;
        }

        // Placement keys are looked up case-insensitively.
        var mapped = FindValueIgnoreCase(_options.PlacementIds, placement.ToString());
        // A placement with no configured id, or with an empty id, is treated as no-fill rather
        // than as an error.
        if (string.IsNullOrEmpty(mapped))
        {
            return null;
        }

        try
        {
            return await _bridge.LoadBannerAsync(mapped, preferredSize, ct);
        }
        catch (Exception ex)
        {
            // Any load exception, including cancellation through ct, becomes a logged warning and
            // a null result.
            _logger.LogWarning(ex, "Meta banner load failed for {Placement}", placement);
            return null;
        }
    }

    public async Task<InterstitialAd?> GetInterstitialAsync(AdPlacement placement, CancellationToken ct = default)
    {
        if (_bridge is null || !_bridge.IsAvailable)
        {
            return null;
        }

        if (!await EnsureInitializedAsync(ct))
        {
            _logger.LogDebug(
                "Meta no-fill for interstitial {Placement}: the Audience Network SDK is not initialised. " +
                "Not round-tripping a request into a dead SDK — see the init-failure log / Sentry issue for the cause.",
                placement);
            return null;
        }

        var mapped = FindValueIgnoreCase(_options.PlacementIds, placement.ToString());
        if (string.IsNullOrEmpty(mapped))
        {
            return null;
        }

        try
        {
            return await _bridge.LoadInterstitialAsync(mapped, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Meta interstitial load failed for {Placement}", placement);
            return null;
        }
    }

    /// <summary>
    /// Scans every entry with an ordinal case-insensitive compare instead of using the indexer, so
    /// the match does not depend on the dictionary's own comparer. The first matching entry wins,
    /// and an empty dictionary gives null. For example, the key "Banner" matches a stored "banner".
    /// </summary>
    private static string? FindValueIgnoreCase(System.Collections.Generic.IReadOnlyDictionary<string, string> dict, string key)
    {
        foreach (var kvp in dict)
        {
            if (string.Equals(kvp.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return kvp.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Without a bridge there is no gate, so the null-coalesce reports the SDK as not initialised.
    /// </summary>
    private Task<bool> EnsureInitializedAsync(CancellationToken ct)
        => _initGate?.EnsureInitializedAsync(ct) ?? Task.FromResult(false);
}
