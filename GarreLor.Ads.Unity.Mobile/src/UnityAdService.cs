/*
 * Serves banner and interstitial ads through an optional Unity Ads bridge, and forwards the
 * bridge's impression events to an optional revenue reporter. Each load call first checks that the
 * bridge is present and available. It then awaits a shared init gate that runs InitializeSdkAsync,
 * looks up the placement ID, and asks the bridge to load. A missing step or a load exception
 * yields null. The impression handler is attached in the constructor and removed in Dispose, so
 * the service must be disposed to detach from a bridge that outlives it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Unity.Mobile;

public sealed class UnityAdService : IDisplayAdService, IDisposable
{
    /// <summary>
    /// Network name written into each impression payload and forwarding-failure log; ProviderName
    /// is a separate display string.
    /// </summary>
    public const string NetworkName = "Unity";

    private readonly UnityAdsOptions _options;
    private readonly IUnityAdsBridge? _bridge;
    private readonly IRevenueShareImpressionReporter? _impressionReporter;
    private readonly ILogger<UnityAdService> _logger;
    /// <summary>
    /// Created only when a bridge exists; both load methods go through it, via
    /// EnsureInitializedAsync, before asking the bridge for an ad.
    /// </summary>
    private readonly MobileSdkInitGate? _initGate;

    // Bridge is optional: without one, GetBannerAsync/GetInterstitialAsync return "not available".
    public UnityAdService(
        IOptions<UnityAdsOptions> options,
        ILogger<UnityAdService> logger,
        IUnityAdsBridge? bridge = null,
        IRevenueShareImpressionReporter? impressionReporter = null)
    {
        _options = options.Value;
        _bridge = bridge;
        _impressionReporter = impressionReporter;
        _logger = logger;

        // Subscribed in the ctor (not lazily inside the load methods) — the bridge can raise the event at any time after SDK
        // initialization, including outside any GetBanner/GetInterstitialAsync call.
        if (_bridge is not null && _impressionReporter is not null)
        {
            _bridge.ImpressionReported += OnBridgeImpressionReported;
        }

        if (_bridge is not null)
        {
            // InitializeSdkAsync is handed to the gate as the delegate it invokes; the load
            // methods reach the gate only through EnsureInitializedAsync.
            _initGate = new MobileSdkInitGate("Unity Ads", InitializeSdkAsync, logger, null, 3);
        }
    }

    public string ProviderName => "Unity Ads";

    public void Dispose()
    {
        if (_bridge is not null && _impressionReporter is not null)
        {
            // Uses the same condition as the constructor, so the handler is removed only when it
            // was actually added.
            _bridge.ImpressionReported -= OnBridgeImpressionReported;
        }

        _initGate?.Dispose();
    }

    /// <summary>
    /// Declared async void because it is an event handler. The whole body sits in try/catch because
    /// an exception escaping an async void method cannot be caught by the bridge that raised the
    /// event.
    /// </summary>
    private async void OnBridgeImpressionReported(object? sender, MobileImpressionEventArgs args)
    {
        try
        {
            // Impressions whose placement and story cannot be resolved to an ad ID are dropped
            // without reporting; adIdIsEquivalent becomes HasStoryContext in the payload.
            if (!ImpressionAttributionResolver.TryResolve(_logger, NetworkName, args.Placement, args.StoryId, out var garreLorAdId, out var adIdIsEquivalent))
            {
                return;
            }

            // Map the SDK's raw micros + ISO 4217 currency onto the right impressions-column unit: EUR goes to the EUR column,
            // any other currency is kept with its ISO code, and no conversion happens.
            long? estimatedRevenueEurMicros = null;
            string? otherCurrencyIsoCode = null;
            long? estimatedRevenueOtherMicros = null;
            // Example: 1500000 micros with "eur" sets the EUR column to 1500000. With "USD" it
            // sets OriginalCurrencyCode "USD" and OriginalRevenueMicros 1500000. With a null
            // currency code all three stay null, so the revenue is not reported. Null micros also
            // leaves all three null.
            if (args.EstimatedRevenueMicros is { } rawMicros)
            {
                if (string.Equals(args.CurrencyCode, "EUR", StringComparison.OrdinalIgnoreCase))
                {
                    estimatedRevenueEurMicros = rawMicros;
                }
                else if (args.CurrencyCode is { } other)
                {
                    otherCurrencyIsoCode = other;
                    estimatedRevenueOtherMicros = rawMicros;
                }
            }

            // The null-forgiving operator holds because this handler is subscribed only when a
            // reporter was supplied.
            await _impressionReporter!.ReportAsync(new ImpressionPayload(
                StoryId: garreLorAdId,
                Network: NetworkName,
                Placement: args.Placement,
                RawNetworkPayload: args.RawNetworkPayload,
                RevenueMicros: estimatedRevenueEurMicros,
                OriginalCurrencyCode: otherCurrencyIsoCode,
                OriginalRevenueMicros: estimatedRevenueOtherMicros,
                ExternalImpressionId: args.ImpressionId,
                HasStoryContext: adIdIsEquivalent));
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed here; the impression is not reported again.
            _logger.LogWarning(ex, "Unity impression report forwarding failed for placement {Placement} story {StoryId}.", args.Placement, args.StoryId);
        }
    }

    public async Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        // A missing or unavailable bridge means no ad, and no initialization is attempted.
        if (_bridge is null || !_bridge.IsAvailable)
        {
            return null;
        }

        if (!await EnsureInitializedAsync(ct))
        {
            // The SDK is not initialised — don't round-trip a request into a dead SDK.
            _logger.LogDebug("Unity no-fill for banner {Placement}: the Unity Ads SDK is not initialised. " +
                             "Not round-tripping a request into a dead SDK — see the init-failure log / Sentry issue for the cause.", placement);
            return null;
        }

        // Case-insensitive lookup — an appsettings-binding path can hand us a dictionary with differently-cased keys.
        var placementId = FindValueIgnoreCase(_options.PlacementIds, placement.ToString());
        // A placement with no configured ID, or an empty one, gives no fill without calling the
        // bridge.
        if (string.IsNullOrEmpty(placementId))
        {
            return null;
        }

        try
        {
            // Any exception from the bridge, cancellation included, becomes a logged warning and a
            // null result, so callers see only an ad or null.
            return await _bridge.LoadBannerAsync(placementId, preferredSize, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Unity banner load failed for {Placement}", placement);
            return null;
        }
    }

    /// <summary>
    /// Mirrors GetBannerAsync step for step, except that the bridge load takes no size.
    /// </summary>
    public async Task<InterstitialAd?> GetInterstitialAsync(AdPlacement placement, CancellationToken ct = default)
    {
        if (_bridge is null || !_bridge.IsAvailable)
        {
            return null;
        }

        if (!await EnsureInitializedAsync(ct))
        {
            _logger.LogDebug("Unity no-fill for interstitial {Placement}: the Unity Ads SDK is not initialised. " +
                             "Not round-tripping a request into a dead SDK — see the init-failure log / Sentry issue for the cause.", placement);
            return null;
        }

        var placementId = FindValueIgnoreCase(_options.PlacementIds, placement.ToString());
        if (string.IsNullOrEmpty(placementId))
        {
            return null;
        }

        try
        {
            return await _bridge.LoadInterstitialAsync(placementId, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Unity interstitial load failed for {Placement}", placement);
            return null;
        }
    }

    /// <summary>
    /// Linear scan that returns the value of the first key matching case-insensitively, e.g. "Home"
    /// matches an entry keyed "home", or null when none does. It works whatever comparer the
    /// dictionary was built with.
    /// </summary>
    private static string? FindValueIgnoreCase(IReadOnlyDictionary<string, string> dict, string key)
    {
        foreach (var pair in dict)
        {
            if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return pair.Value;
            }
        }

        return null;
    }

    /// <summary>Initializes the SDK through <see cref="MobileSdkInitGate"/>; false when there is no bridge.</summary>
    private Task<bool> EnsureInitializedAsync(CancellationToken ct) => _initGate?.EnsureInitializedAsync(ct) ?? Task.FromResult(false);

    // A blank Game ID is a permanent failure; a bridge that reports "not initialised" is a transient one.
    private async Task<MobileSdkInitOutcome> InitializeSdkAsync(CancellationToken ct)
    {
        // iOS and Mac Catalyst read IosGameId; every other platform, not only Android, reads
        // AndroidGameId.
        var gameId = IsIos() ? _options.IosGameId : _options.AndroidGameId;
        if (string.IsNullOrWhiteSpace(gameId))
        {
            _logger.LogError(
                "Unity Ads: no Game ID is configured for this platform ({Key}). The SDK cannot be initialised, so no banner or interstitial can fill here.",
                IsIos() ? $"{UnityAdsOptions.SectionName}:IosGameId" : $"{UnityAdsOptions.SectionName}:AndroidGameId");
            return MobileSdkInitOutcome.PermanentlyUnavailable;
        }

        // TestMode is passed straight to the bridge. An exception from the bridge is not caught
        // here and propagates to the gate.
        return await _bridge!.InitializeAsync(gameId, _options.TestMode, ct)
            ? MobileSdkInitOutcome.Succeeded
            : MobileSdkInitOutcome.Failed;
    }

    // Mac Catalyst uses the iOS Game ID.
    private static bool IsIos() => OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst();
}
