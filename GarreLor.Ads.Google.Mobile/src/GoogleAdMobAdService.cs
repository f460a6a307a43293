using System.Reflection;
using System.Runtime.CompilerServices;
using GarreLor.Ads.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// Google AdMob adapter for the mobile app, wrapping the native Android + iOS Mobile Ads SDKs through
/// <see cref="IAdMobBridge"/>.
///
/// Bridge instances are NOT created here — the host registers <see cref="IAdMobBridge"/>. When no bridge is registered
/// the service simply returns null.
/// </summary>
public sealed class GoogleAdMobAdService : IDisplayAdService, IDisposable
{
    /// <summary>The network name impressions are reported under.</summary>
    public const string NetworkName = "Google";

    private readonly GoogleAdMobOptions _options;
    private readonly IAdMobRuntimeSource _runtime;
    private readonly IAdMobRuntimeReadiness? _runtimeReadiness;
    private readonly IAdMobBridge? _bridge;
    private readonly IRevenueShareImpressionReporter? _impressionReporter;
    private readonly IAdAudience? _adAudience;
    private readonly IAdViewerAgeSource _viewerAge;
    private readonly TimeProvider _clock;
    private readonly ILogger<GoogleAdMobAdService> _logger;

    /// <summary>
    /// Null exactly when no bridge is registered; then EnsureInitializedAsync reports not
    /// initialised.
    /// </summary>
    private readonly MobileSdkInitGate? _initGate;

    public GoogleAdMobAdService(
        IOptions<GoogleAdMobOptions> options,
        ILogger<GoogleAdMobAdService> logger,
        IAdMobBridge? bridge = null,
        IRevenueShareImpressionReporter? impressionReporter = null,
        IAdMobRuntimeSource? runtime = null,
        IAdAudience? adAudience = null,
        IAdViewerAgeSource? viewerAge = null,
        TimeProvider? clock = null,
        IAdMobRuntimeReadiness? runtimeReadiness = null)
    {
        _options = options.Value;
        _runtime = runtime ?? new OptionsAdMobRuntimeSource(options);
        _runtimeReadiness = runtimeReadiness;
        _bridge = bridge;
        _impressionReporter = impressionReporter;
        _adAudience = adAudience;
        _viewerAge = viewerAge ?? new UnknownAdViewerAgeSource();
        _clock = clock ?? TimeProvider.System;
        _logger = logger;

        // Subscribe to the bridge's served-impression events so every served ad is counted. Unsubscribed in Dispose.
        if (_bridge is not null && _impressionReporter is not null)
        {
            // Only subscribed when both are present, and Dispose unsubscribes under the same
            // condition, so the pair stays balanced.
            _bridge.ImpressionReported += OnBridgeImpressionReported;
        }

        if (_bridge is not null)
        {
            // The init delegate maps a false result from the bridge to Failed instead of
            // throwing.
            _initGate = new MobileSdkInitGate(
                "AdMob",
                async ct => await _bridge.InitializeAsync(_options.AndroidAppId, _options.IosAppId, ct)
                    ? MobileSdkInitOutcome.Succeeded
                    : MobileSdkInitOutcome.Failed,
                _logger,
                "The bridge logs (and captures to Sentry) the underlying cause; on Fire OS the usual one is that "
                    + "the device ships no Google Play Services.",
                3);
        }
    }

    public string ProviderName => "Google AdMob";

    public void Dispose()
    {
        if (_bridge is not null && _impressionReporter is not null)
        {
            _bridge.ImpressionReported -= OnBridgeImpressionReported;
        }

        _initGate?.Dispose();
    }

    /// <summary>
    /// async void because it is an event handler: an escaping exception could not be observed, so
    /// the whole body is wrapped in try/catch.
    /// </summary>
    private async void OnBridgeImpressionReported(object? sender, MobileImpressionEventArgs args)
    {
        if (_impressionReporter is null)
        {
            return;
        }

        try
        {
            // An EUR amount is reported as is; any other currency is handed on as the original amount.
            long? revenueEurMicros = null;
            string? originalCurrencyCode = null;
            long? originalRevenueMicros = null;
            // A null amount means no paid value; all three revenue fields then stay null and the
            // impression is reported unpriced.
            if (args.EstimatedRevenueMicros is { } nativeMicros)
            {
                // No currency code = nothing to convert by. The impression itself still counts, unpriced.
                if (string.IsNullOrWhiteSpace(args.CurrencyCode))
                {
                    _logger.LogError(
                        "AdMob paid event for placement {Placement} story {StoryId} reported {Micros} micros with NO currency code. The amount cannot be converted and is dropped; the impression will be captured unpriced and can never be re-priced (AdImpressionEvents is append-only).",
                        args.Placement,
                        args.StoryId,
                        nativeMicros);
                }
                else
                {
                    // Only an exact "EUR" code, ignoring case, is passed as EUR micros; e.g. "eur"
                    // 1500000 micros becomes RevenueMicros 1500000, while "USD" 1500000 goes out
                    // as OriginalCurrencyCode "USD" with OriginalRevenueMicros 1500000.
                    if (string.Equals(args.CurrencyCode, "EUR", StringComparison.OrdinalIgnoreCase))
                    {
                        revenueEurMicros = nativeMicros;
                    }
                    else
                    {
                        originalCurrencyCode = args.CurrencyCode;
                        originalRevenueMicros = nativeMicros;
                    }
                }
            }

            // When attribution cannot be resolved the impression is not reported at all.
            if (!ImpressionAttributionResolver.TryResolve(
                    _logger, NetworkName, args.Placement, args.StoryId, out int? resolvedStoryId, out bool hasStoryContext))
            {
                return;
            }

            await _impressionReporter.ReportAsync(new ImpressionPayload(
                resolvedStoryId,
                NetworkName,
                args.Placement,
                args.RawNetworkPayload,
                RevenueMicros: revenueEurMicros,
                OriginalCurrencyCode: originalCurrencyCode,
                OriginalRevenueMicros: originalRevenueMicros,
                // The key minted at impression time makes the report safe to send twice.
                ExternalImpressionId: args.ImpressionId,
                HasStoryContext: hasStoryContext));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "AdMob impression report forwarding failed for placement {Placement} story {StoryId}.",
                args.Placement,
                args.StoryId);
        }
    }

    public async Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        // The audience check comes first so that a viewer outside the audience causes no SDK call,
        // posture stamping or init.
        if (_adAudience is not null && !_adAudience.ShouldShowAds)
        {
            _logger.LogDebug("AdMob no-fill for banner {Placement}: viewer is not in the ad audience (ads disabled, or the user is premium) — refusing before the SDK is asked for anything.", placement);
            return null;
        }

        if (_bridge is null || !_bridge.IsAvailable)
        {
            _logger.LogDebug(
                "AdMob no-fill for banner {Placement}: {Reason}.",
                placement,
                _bridge is null ? "no bridge registered (SDK not wired on this host)" : "bridge unavailable — mobile-ads-enabled flag off, UMP consent not Obtained/NotRequired, or platform unsupported (see MauiAdMobBridge.StartAsync logs)");
            return null;
        }

        // The posture must be stamped before init and the load, so no request leaves untagged.
        if (!ApplyMinorAdsPosture(placement, "banner"))
        {
            return null;
        }

        // A load is never attempted against an SDK that did not initialise.
        if (!await EnsureInitializedAsync(ct))
        {
            _logger.LogDebug("AdMob no-fill for banner {Placement}: the Mobile Ads SDK is not initialised. Not round-tripping a request into a dead SDK — see the bridge's init-failure log / Sentry issue for the cause.", placement);
            return null;
        }

        // Give the runtime caches a chance to warm before the unit id is resolved; on expiry configuration is used.
        if (_runtimeReadiness is { IsReady: false })
        {
            bool runtimeWarm = await _runtimeReadiness.WaitUntilReadyAsync(ct);
            if (!runtimeWarm)
            {
                _logger.LogDebug("AdMob {Kind} {Placement}: the runtime caches were still cold when the readiness budget expired — resolving from configuration for this request. The prime keeps retrying, so a later request this session can still get the operator's values.", "banner", placement);
            }
        }

        string? unitId = ResolveUnitId(placement, interstitial: false);
        if (string.IsNullOrEmpty(unitId))
        {
            _logger.LogInformation(
                "AdMob no-fill for banner {Placement} on {Platform}: no ad-unit id resolved (production mode with no AdMob unit row at /management/ads and none in config, or the row is disabled).",
                placement,
                CurrentPlatform);
            return null;
        }

        _logger.LogDebug(
            "AdMob banner {Placement} on {Platform}: requesting unit {UnitId} (testUnits={UseTestUnits}).",
            placement,
            CurrentPlatform,
            unitId,
            UseTestUnits);

        try
        {
            // Any load exception is logged and turned into no-fill, so callers only ever see an ad
            // or null.
            return await _bridge.LoadBannerAsync(unitId, preferredSize, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AdMob banner load failed for {Placement}", placement);
            return null;
        }
    }

    public async Task<InterstitialAd?> GetInterstitialAsync(AdPlacement placement, CancellationToken ct = default)
    {
        // Unlike the banner leg, the interstitial leg makes no ad-audience check before asking the
        // bridge.
        if (_bridge is null || !_bridge.IsAvailable)
        {
            _logger.LogDebug(
                "AdMob no-fill for interstitial {Placement}: {Reason}.",
                placement,
                _bridge is null ? "no bridge registered (SDK not wired on this host)" : "bridge unavailable — mobile-ads-enabled flag off, UMP consent not Obtained/NotRequired, or platform unsupported (see MauiAdMobBridge.StartAsync logs)");
            return null;
        }

        if (!ApplyMinorAdsPosture(placement, "interstitial"))
        {
            return null;
        }

        // Same ordering as the banner leg above: the SDK must be initialised before any request.
        if (!await EnsureInitializedAsync(ct))
        {
            _logger.LogDebug("AdMob no-fill for interstitial {Placement}: the Mobile Ads SDK is not initialised. Not round-tripping a request into a dead SDK — see the bridge's init-failure log / Sentry issue for the cause.", placement);
            return null;
        }

        // The same readiness wait the banner leg takes.
        if (_runtimeReadiness is { IsReady: false })
        {
            bool runtimeWarm = await _runtimeReadiness.WaitUntilReadyAsync(ct);
            if (!runtimeWarm)
            {
                _logger.LogDebug("AdMob {Kind} {Placement}: the runtime caches were still cold when the readiness budget expired — resolving from configuration for this request. The prime keeps retrying, so a later request this session can still get the operator's values.", "interstitial", placement);
            }
        }

        string? unitId = ResolveUnitId(placement, interstitial: true);
        if (string.IsNullOrEmpty(unitId))
        {
            _logger.LogInformation(
                "AdMob no-fill for interstitial {Placement} on {Platform}: no ad-unit id resolved (production mode with no AdMob unit row/config, or the row is disabled).",
                placement,
                CurrentPlatform);
            return null;
        }

        _logger.LogDebug(
            "AdMob interstitial {Placement} on {Platform}: requesting unit {UnitId} (testUnits={UseTestUnits}).",
            placement,
            CurrentPlatform,
            unitId,
            UseTestUnits);

        try
        {
            return await _bridge.LoadInterstitialAsync(unitId, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AdMob interstitial load failed for {Placement}", placement);
            return null;
        }
    }

    /// <summary>
    /// The placement argument is ignored; whatever banner the bridge holds is cleared.
    /// </summary>
    public Task ClearBannerAsync(AdPlacement placement, CancellationToken ct = default)
    {
        // A Google banner is only ever held for one placement at a time, so dropping whatever is held clears it.
        _bridge?.ClearBanner();
        return Task.CompletedTask;
    }

    /// <summary>
    /// SDK bring-up through <see cref="MobileSdkInitGate"/>; <c>false</c> when no bridge is registered.
    /// </summary>
    private Task<bool> EnsureInitializedAsync(CancellationToken ct)
        => _initGate?.EnsureInitializedAsync(ct) ?? Task.FromResult(false);

    /// <summary>
    /// Stamps the minor-ads posture onto the bridge before a request is built. Returns <c>false</c> to refuse the
    /// request: either the posture says to suppress ads, or the posture could not be applied and it carried a
    /// protective tag (<see cref="MinorAdsPosture.TagForChildDirectedTreatment"/> ||
    /// <see cref="MinorAdsPosture.TagForUnderAgeOfConsent"/>).
    /// </summary>
    private bool ApplyMinorAdsPosture(AdPlacement placement, string format)
    {
        if (_bridge is null)
        {
            return true;
        }

        // The date is taken in UTC, so a viewer's birthday can fall a day early or late against
        // their local calendar.
        DateOnly today = DateOnly.FromDateTime(_clock.GetUtcNow().UtcDateTime);
        DateOnly? viewerBirthDate;
        try
        {
            viewerBirthDate = _viewerAge.ViewerBirthDate;
        }
        catch (Exception ex)
        {
            // A throwing age source must not fail ad loading; fall back to the unknown-age posture.
            _logger.LogWarning(ex, "AdMob: the viewer-age source threw for {Format} {Placement}. Falling back to the unknown-age posture.", format, placement);
            viewerBirthDate = null;
        }

        MinorAdsPosture posture = MinorAdsPolicy.Decide(viewerBirthDate, today, _options.MinorAds);

        try
        {
            // Must come before the SuppressAds check so the posture reaches the bridge even when
            // this request is then refused.
            _bridge.ApplyMinorAdsPosture(posture);
        }
        catch (Exception ex)
        {
            // Refuse only when the posture carried a protective tag; otherwise serve anyway.
            bool hadTag = posture.TagForChildDirectedTreatment || posture.TagForUnderAgeOfConsent;
            _logger.LogError(
                ex,
                "AdMob: applying the minor-ads posture failed for {Format} {Placement} (band {Band}, protective={Protective}). {Action}",
                format,
                placement,
                posture.Band,
                hadTag,
                hadTag
                    ? "REFUSING the ad request — serving it would mean an untagged request for a viewer known to be a minor."
                    : "Serving anyway — the posture carried no protective tag, only a creative ceiling, and refusing would be a total ad outage for a non-safety failure.");
            // Refused only when the failed posture had to carry tfcd or tfua; a rating ceiling
            // alone is not worth an outage.
            return !hadTag;
        }

        // Suppression is checked after the posture has been applied, so the bridge is still left
        // tagged for the next request.
        if (posture.SuppressAds)
        {
            _logger.LogInformation(
                "AdMob no-fill for {Format} {Placement}: the viewer is a known minor (band {Band}) and Ads:Google:Mobile:MinorAds:SuppressAdsForKnownMinors is on.",
                format,
                placement,
                posture.Band);
            return false;
        }

        _logger.LogDebug(
            "AdMob {Format} {Placement}: minor-ads posture band={Band} tfcd={Tfcd} tfua={Tfua} maxRating={Rating} personalized={Personalized}.",
            format,
            placement,
            posture.Band,
            posture.TagForChildDirectedTreatment,
            posture.TagForUnderAgeOfConsent,
            posture.MaxAdContentRating,
            posture.PersonalizedAdsAllowed);
        return true;
    }

    /// <summary>
    /// A per-platform runtime override wins over configuration; null from the source falls back to
    /// the options flag.
    /// </summary>
    private bool UseTestUnits
        => _runtime.GetUseTestUnitsOverride(CurrentPlatform) ?? _options.UseTestUnits;

    /// <summary>
    /// The AdMob unit id for a placement:
    /// <list type="number">
    /// <item>Test mode (<c>UseTestUnits</c> set) → AdMob's public test unit for the platform (Android/iOS × banner/interstitial).</item>
    /// <item>Otherwise → the per-placement unit id from the runtime source, or null when none is configured.</item>
    /// </list>
    /// </summary>
    private string? ResolveUnitId(AdPlacement placement, bool interstitial)
    {
        if (_bridge is null)
        {
            return null;
        }

        if (UseTestUnits)
        {
            // The tuple switch covers all four combinations, so every platform and format pair has
            // a test unit.
            return (IsIos(), interstitial) switch
            {
                (false, false) => GoogleAdMobOptions.TestAndroidBannerUnit,
                (true, false) => GoogleAdMobOptions.TestIosBannerUnit,
                (false, true) => GoogleAdMobOptions.TestAndroidInterstitialUnit,
                (true, true) => GoogleAdMobOptions.TestIosInterstitialUnit,
            };
        }

        // In live mode a null here means no-fill; configuration and test units are never mixed in
        // as a fallback.
        return _runtime.GetUnitId(CurrentPlatform, placement);
    }

    /// <summary>
    /// Any platform other than iOS or Mac Catalyst is reported as Android, including platforms with
    /// no SDK.
    /// </summary>
    private static string CurrentPlatform => IsIos()
        ? "iOS"
        : "Android";

    // Mac Catalyst is treated as iOS.
    private static bool IsIos() => OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst();

}

/// <summary>
/// Bound from the <c>Ads:Google:Mobile</c> configuration section. Android and iOS each carry their own
/// app id (<see cref="AndroidAppId"/> / <see cref="IosAppId"/>).
/// </summary>
public class GoogleAdMobOptions
{
    public const string SectionName = "Ads:Google:Mobile";

    /// <summary>
    /// AdMob's public sample test units — guaranteed fill, no account state involved. They are used only when
    /// <see cref="UseTestUnits"/> is set. They are not secrets.
    /// </summary>
    public const string TestAndroidBannerUnit = "ca-app-pub-3940256099942544/6300978111";
    public const string TestIosBannerUnit = "ca-app-pub-3940256099942544/2934735716";
    public const string TestAndroidInterstitialUnit = "ca-app-pub-3940256099942544/1033173712";
    public const string TestIosInterstitialUnit = "ca-app-pub-3940256099942544/4411468910";

    /// <summary>
    /// Makes both platforms use AdMob's public test units instead of the configured ad-unit ids. A development toggle;
    /// it must never be the source of a production unit id.
    /// </summary>
    public bool UseTestUnits { get; set; }

    /// <summary>Android <c>GADApplicationIdentifier</c>.</summary>
    public string AndroidAppId { get; set; } = string.Empty;

    /// <summary>iOS <c>GADApplicationIdentifier</c> (iOS builds only; unused on Android).</summary>
    public string IosAppId { get; set; } = string.Empty;

    // Per-placement unit ids, keyed by placement name (case-insensitive).
    public Dictionary<string, string> AndroidUnitIds { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, string> IosUnitIds { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The viewer-age posture for the Google network, bound from <c>Ads:Google:Mobile:MinorAds</c>.
    /// </summary>
    public MinorAdsOptions MinorAds { get; set; } = new();
}

/// <summary>
/// <see cref="IAdMobRuntimeSource"/> that reads straight from <see cref="GoogleAdMobOptions"/> through IOptions.
/// </summary>
public sealed class OptionsAdMobRuntimeSource : IAdMobRuntimeSource
{
    private readonly IOptions<GoogleAdMobOptions> _options;

    public OptionsAdMobRuntimeSource(IOptions<GoogleAdMobOptions> options) => _options = options;

    public bool? GetUseTestUnitsOverride(string platform)
        // This source has only configuration values, so there is never an override to report.
        => null;

    public bool ConfiguredUseTestUnits => _options.Value.UseTestUnits;

    /// <summary>
    /// Reads the per-placement unit id for the platform from configuration. Missing/empty → null.
    /// </summary>
    public string? GetUnitId(string platform, AdPlacement placement)
    {
        GoogleAdMobOptions opts = _options.Value;
        // Only "iOS", ignoring case, selects the iOS table; any other platform string reads the
        // Android table.
        IReadOnlyDictionary<string, string> dict = IsIos(platform) ? opts.IosUnitIds : opts.AndroidUnitIds;
        string? value = FindValueIgnoreCase(dict, placement.ToString());
        // A whitespace-only configured id counts as missing, so it gives no-fill instead of a bad
        // request.
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private static bool IsIos(string platform) =>
        string.Equals(platform, "iOS", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Scans linearly instead of using the indexer, so matching ignores case even when the
    /// dictionary was bound with a case-sensitive comparer.
    /// </summary>
    private static string? FindValueIgnoreCase(IReadOnlyDictionary<string, string> dict, string key)
    {
        foreach (KeyValuePair<string, string> kv in dict)
        {
            if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return kv.Value;
            }
        }

        return null;
    }
}
