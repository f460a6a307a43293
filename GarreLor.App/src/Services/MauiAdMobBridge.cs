using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using GarreLor.App.Shared.Services;
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Google.Mobile;

#if ANDROID
using Android.Gms.Common;
#endif

namespace GarreLor.App.Services;

/// <summary>
/// The MAUI <see cref="IAdMobBridge"/>. Ads stay off until the <c>mobile-ads-enabled</c>
/// runtime flag is on AND consent has resolved to a usable state.
///
/// <para>On platforms without a native ad stack nothing here can run, so consent simply reports
/// "not available" and <see cref="StartAsync"/> returns early.</para>
/// </summary>
public sealed class MauiAdMobBridge : IAdMobBridge, IMobileDisplayBridge, IDisposable
{
    public void OnAppBackgrounded() { }
    public void OnAppForegrounded() { }
    public event EventHandler<MobileImpressionEventArgs>? ImpressionReported;

    private const string ConsentPromptShownKey = "os.ad-consent-prompt-shown";
    private static readonly TimeSpan PaidEventGrace = TimeSpan.FromSeconds(8);
    private readonly IGarreLorApiClient _api;
    private readonly IAdStoryContext _storyContext;
    private readonly IConfiguration _config;
    private readonly ILogger<MauiAdMobBridge> _logger;
    private bool _flagEnabled;
    private bool _sdkInitialized;
    private bool _disposed;

    public MauiAdMobBridge(
        IGarreLorApiClient api,
        IAdStoryContext storyContext,
        IConfiguration config,
        ILogger<MauiAdMobBridge> logger,
        IAdsRuntimeConfigState adsRuntimeConfig)
    {
        _api           = api;
        _storyContext  = storyContext;
        _config        = config;
        _logger        = logger;
    }

    /// <summary>
    /// True only on a native platform.
    /// </summary>
    private static bool PlatformSupported =>
#if ANDROID || IOS || MACCATALYST
        true;
#else
        false;
#endif

    private int _consentFaultReported;

    // Serializes InitializeAsync.
    private readonly SemaphoreSlim _initLock = new(1, 1);

    /// <inheritdoc />
    /// <remarks>
    /// True only when the bridge is active (supported platform and flag on) and consent allows
    /// ad requests.
    /// </remarks>
    public bool IsAvailable => IsActive && CanRequestAds;

    public bool IsActive => PlatformSupported && _flagEnabled;

    public AdConsentStatus ConsentStatus { get; private set; }

    /// <summary>
    /// EU posture: ads may only be requested once UMP has resolved to a usable state
    /// (not-required or obtained). Unknown/Required → no ad requests.
    /// </summary>
    public bool CanRequestAds => ConsentStatus is AdConsentStatus.NotRequired or AdConsentStatus.Obtained;

    public bool IsPrivacyOptionsRequired => false;

    /// <summary>
    /// Flag-fetch + consent resolution only. SDK initialisation is left to
    /// <see cref="InitializeAsync"/>.
    /// </summary>
    public async Task StartAsync(CancellationToken ct = default)
    {
        if (!PlatformSupported)
        {
            _logger.LogInformation("AdMob: not supported on this platform — mobile ads disabled.");
            return;
        }

        try
        {
            var snap = await _api.GetRuntimeFlagsAsync();
            _flagEnabled = snap?.MobileAdsEnabled ?? false;
        }
        catch (Exception ex)
        {
            // Unreachable config backend → stay off (ads are best-effort, same as the store).
            _logger.LogWarning(ex, "AdMob: runtime-flags fetch failed — mobile ads stay off for this session.");
            _flagEnabled = false;
        }

        if (!_flagEnabled)
        {
            _logger.LogInformation("AdMob: the 'mobile-ads-enabled' runtime flag is off — no consent form, no SDK init, no ad requests.");
            return;
        }

        await RequestConsentAsync(ct);
    }

    /// <summary>
    /// Returns the current consent state.
    /// </summary>
    public async Task<AdConsentStatus> RequestConsentAsync(CancellationToken ct = default, bool force = false)
    {
        // Off-device the neutral answer is what every importer already treats as "ads off".
        if (!PlatformSupported) return AdConsentStatus.Unknown;

        return ConsentStatus;
    }

    public Task ShowPrivacyOptionsAsync(CancellationToken ct = default) => Task.CompletedTask;

    /// <summary>Re-read the current UMP consent status, e.g. after the privacy-options form is dismissed.</summary>
    public AdConsentStatus RefreshConsentStatus() => ConsentStatus;

    /// <summary>Native AdMob / Ad Manager SDK init — refused until the flag is on and consent allows ads.</summary>
    public async Task<bool> InitializeAsync(string androidAppId, string iosAppId, CancellationToken ct = default)
    {
        if (!PlatformSupported) return false;
        if (_sdkInitialized) return true;
        if (!_flagEnabled || !CanRequestAds)
        {
            _logger.LogWarning(
                "AdMob: InitializeAsync refused — flagEnabled={Flag} consent={Consent}. The SDK is not initialised.",
                _flagEnabled, ConsentStatus);
            return false;
        }

        // Serialize: concurrent first loads can all reach here.
        await _initLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_sdkInitialized) return true;

            await Task.CompletedTask;
            return false;
        }
        catch (Exception ex)
        {
            ReportInitFailure(ex, androidAppId, iosAppId);
            return false;
        }
        finally
        {
            _initLock.Release();
        }
    }

    /// <summary>
    /// Surfaces an AdMob SDK init failure to the log and to Sentry.
    /// </summary>
    private void ReportInitFailure(Exception ex, string? androidAppId, string? iosAppId)
    {
        var playServices = DescribePlayServices();
        _logger.LogError(ex,
            "AdMob: Mobile Ads SDK init failed — no ads this session. Google Play Services: {PlayServices}.", playServices);

        Sentry.SentrySdk.CaptureException(ex, scope =>
        {
            scope.SetTag("fault.category", "admob-sdk-init");
            scope.SetTag("admob.play_services", playServices);
            scope.SetExtra("admob.android_app_id", androidAppId);
            scope.SetExtra("admob.ios_app_id", iosAppId);
            scope.SetExtra("admob.consent_status", ConsentStatus.ToString());
        });
    }

    /// <summary>
    /// UMP finished without resolving a presentable consent state, so consent stays unresolved and
    /// AdMob never initialises. <see cref="CanRequestAds"/> stays false; this only reports it.
    /// </summary>
    private void ReportConsentInfoFailure(
        bool consentInfoUpdated,
        bool? consentFormAvailable,
        AdConsentInfoUpdate update,
        Sentry.SentryLevel level)
    {
        // One per process — see _consentFaultReported.
        if (Interlocked.CompareExchange(ref _consentFaultReported, 1, 0) != 0) return;

        var updateFailed = level == Sentry.SentryLevel.Warning;
        var message = updateFailed
            ? "AdMob: UMP consent-info update failed — no ad requests on this device until it succeeds."
            : "AdMob: UMP has no presentable consent form — no ad requests on this device.";

        _logger.Log(updateFailed ? LogLevel.Warning : LogLevel.Error,
            "AdMob: UMP could not resolve a presentable consent state (consentInfoUpdated={Updated} " +
            "consentFormAvailable={FormAvailable} status={Status} umpError={Code} {Message}), so " +
            "CanRequestAds stays false — the Mobile Ads SDK is never initialised and NO ad request " +
            "is made on this device. The usual cause is publisher-side: the GDPR and US-state " +
            "messages in AdMob → Privacy & messaging must be PUBLISHED and must list THIS " +
            "platform's app entry (they are scoped per app entry, and Android and iOS are " +
            "separate entries).",
            consentInfoUpdated,
            consentFormAvailable,
            ConsentStatus,
            update.ErrorCode,
            update.ErrorMessage);

        Sentry.SentrySdk.CaptureMessage(message, scope =>
        {
            scope.SetTag("fault.category", "admob-ump-consent-info");
            scope.SetTag("admob.consent_status", ConsentStatus.ToString());
            scope.SetTag("admob.consent_info_updated", consentInfoUpdated ? "true" : "false");
            scope.SetTag("admob.consent_form_available",
                consentFormAvailable?.ToString().ToLowerInvariant() ?? "unknown");

            if (!update.Updated)
            {
                scope.SetTag("admob.ump_error_code", update.ErrorCode ?? "unknown");
                scope.SetTag("admob.ump_error_message", TagSafe(update.ErrorMessage));
            }

            scope.SetTag("admob.play_services", DescribePlayServices());
        }, level);
    }

    private static string TagSafe(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "none";
        return value.Length <= 200 ? value : value[..(200 - "…[truncated]".Length)] + "…[truncated]";
    }

    /// <summary>Describes Google Play Services availability for fault reports.</summary>
    private static string DescribePlayServices()
    {
        var (installed, detail) = ProbePlayServices();
        return detail;
    }

    private static (bool? Installed, string Detail) ProbePlayServices()
    {
#if ANDROID
        try
        {
            var result = GooglePlayServicesUtil.IsGooglePlayServicesAvailable(Android.App.Application.Context!);
            return result == ConnectionResult.Success
                ? (true, "available")
                : (false, $"unavailable-{result}");
        }
        catch (Exception probeEx)
        {
            return (null, $"probe-failed—{probeEx.GetType().Name}");
        }
#else
        return (null, "n/a");
#endif
    }

    public Task<BannerAd?> LoadBannerAsync(string unitId, AdSize size, CancellationToken ct)
    {
        if (IsAvailable && !string.IsNullOrWhiteSpace(unitId))
        {
            // Without a native ad stack the slot renders empty rather than failing.
        }
        return Task.FromResult<BannerAd?>(null);
    }

    public void ClearBanner() { }

    public async Task<InterstitialAd?> LoadInterstitialAsync(string unitId, CancellationToken ct)
    {
        if (!IsAvailable || string.IsNullOrWhiteSpace(unitId)) return null;
        await Task.CompletedTask;
        return null;
    }

    /// <summary>
    /// Per-platform native view factory. Returns null — the slot renders empty rather than failing.
    /// </summary>
    public View? CreateAnchoredBannerView() =>
        null;

    private void RaiseImpression(
        AdPlacement placement,
        int storyId,
        string? unitId,
        Guid impressionId,
        long? revenueMicros,
        string? currencyCode)
    {
        var platform = OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst() ? "iOS" : "Android";
        ImpressionReported?.Invoke(this, new MobileImpressionEventArgs
        {
            Placement = placement,
            StoryId = storyId,
            UnitId = unitId,
            ImpressionId = impressionId,
            EstimatedRevenueMicros = revenueMicros,
            CurrencyCode = currencyCode,
            RawNetworkPayload = unitId is null ? null : $"{{\"unitId\":\"{unitId}\",\"platform\":\"{platform}\"}}",
        });
    }

    public void ApplyMinorAdsPosture(MinorAdsPosture posture)
    {
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _initLock.Dispose();
    }
}
