using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Globalization;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Analytics;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI analytics bootstrapper. Runs once during MAUI startup (called via
/// <see cref="IClientAnalyticsBootstrapper"/>) to:
/// <list type="number">
///   <item>Load-or-mint a stable per-install session token from <see cref="Preferences"/>.</item>
///   <item>Emit it as the <c>&lt;meta name="os-analytics-session"&gt;</c> header, together with
///     the device class and, when available, the channel and fingerprint meta tags.</item>
///   <item>Compute the fingerprint hash from platform, device class, locale, observed IP
///     octet and the analytics salt.</item>
///   <item>Attach the <see cref="NativeAnalyticsBeaconSink"/> to
///     <c>window.garrelorAnalytics</c> so JS calls route through MAUI's HttpClient.</item>
/// </list>
///
/// <para><b>Failure modes:</b> if any step throws, a warning is logged and events will not
/// flow until the next app start.</para>
/// </summary>
public sealed class MauiAnalyticsBootstrapper : IClientAnalyticsBootstrapper, IDisposable
{
    /// <summary>
    /// Changing this key orphans every stored token, so each install would mint a fresh session on
    /// its next start.
    /// </summary>
    private const string PreferenceKey = "garrelor.analytics.session_token";

    private readonly IJSRuntime _js;
    private readonly IAuthState _authState;
    private readonly IConfiguration _config;
    private readonly IGarreLorApiClient _apiClient;
    private readonly ILogger<MauiAnalyticsBootstrapper> _logger;
    private readonly NativeAnalyticsBeaconSink _sink;
    private DotNetObjectReference<NativeAnalyticsBeaconSink>? _sinkRef;

    public MauiAnalyticsBootstrapper(
        IJSRuntime js,
        IAuthState authState,
        IConfiguration configuration,
        IGarreLorApiClient apiClient,
        ILogger<MauiAnalyticsBootstrapper> logger,
        ILogger<NativeAnalyticsBeaconSink> sinkLogger)
    {
        _js = js;
        _authState = authState;
        _config = configuration;
        _apiClient = apiClient;
        _logger = logger;
        // The sink is built once here, so the same instance backs every DotNetObjectReference
        // handed to JS.
        _sink = new NativeAnalyticsBeaconSink(apiClient, authState, sinkLogger);
    }

    public async Task BootstrapAsync(CancellationToken ct = default)
    {
        try
        {
            // Runs before the salt request, so an existing install keeps its token even if the
            // request fails.
            var sessionToken = LoadOrMintSessionToken();

            // Normalise the distribution identity to an analytics channel slug.
            // An unmapped identity yields no channel, so no channel meta tag is emitted.
            var metaChannel = AnalyticsChannel.Normalize(BuildChannel.DistributionIdentity);
            var deviceClass = ResolveDeviceClass();

            // Pull the server-side analytics salt. If none comes back, the fingerprint
            // falls back to the configured or built-in fallback salt.
            var saltResponse = await _apiClient.GetAnalyticsSaltAsync(ct);
            // A null salt response only changes the salt and IP field of the hash; the hash itself
            // is still computed unless the feature flag is off.
            var fingerprintHash = ComputeFingerprintHash(saltResponse);

            // Values are HTML-encoded before being spliced into single-quoted JS strings; the
            // channel and fingerprint calls are left out entirely when empty.
            await _js.InvokeVoidAsync("eval", ct, new object[]
            {
                $$"""
                (function(){
                    function setMeta(name, content) {
                        var m = document.querySelector('meta[name="'+name+'"]');
                        if (!m) { m = document.createElement('meta'); m.setAttribute('name', name); document.head.appendChild(m); }
                        m.setAttribute('content', content);
                    }
                    setMeta('os-analytics-session', '{{System.Net.WebUtility.HtmlEncode(sessionToken)}}');
                    setMeta('os-analytics-device-class', '{{System.Net.WebUtility.HtmlEncode(deviceClass)}}');
                    {{(string.IsNullOrEmpty(metaChannel) ? "" : $"setMeta('os-analytics-channel', '{System.Net.WebUtility.HtmlEncode(metaChannel)}');")}}
                    {{(string.IsNullOrEmpty(fingerprintHash) ? "" : $"setMeta('os-analytics-fingerprint', '{System.Net.WebUtility.HtmlEncode(fingerprintHash)}');")}}
                }())
                """,
            });

            // The ??= reuses one reference across repeated bootstraps, so Dispose has only one
            // handle to release.
            _sinkRef ??= DotNetObjectReference.Create(_sink);
            await _js.InvokeVoidAsync("garrelorAnalytics.attachNativeSink", ct, _sinkRef);

            _logger.LogInformation(
                "MAUI analytics bootstrap complete — transport=native hasToken={HasToken} hasFingerprint={HasFingerprint} usedApiSalt={UsedApiSalt} channel={Channel} deviceClass={DeviceClass}",
                !string.IsNullOrEmpty(sessionToken),
                !string.IsNullOrEmpty(fingerprintHash),
                saltResponse is not null,
                metaChannel ?? "(unrecognised)",
                deviceClass);
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation, is swallowed here, so callers never see
            // bootstrap failures.
            _logger.LogWarning(ex,
                "MAUI analytics bootstrap failed; events will not flow until next app start.");
        }
    }

    public void Dispose()
    {
        // Releasing the reference means JS calls through the attached sink can no longer reach
        // .NET.
        _sinkRef?.Dispose();
        _sinkRef = null;
    }

    /// <summary>
    /// Computes
    /// <c>SHA256("&lt;Browser&gt;|&lt;DeviceClass&gt;|&lt;Locale&gt;|&lt;ObservedIpFirstOctetOrLiteral&gt;|&lt;LocalePrefix&gt;|&lt;Salt&gt;")</c>
    /// as a lower-case hex string.
    /// <para>
    /// Returns <c>null</c> when <c>Analytics:CrossDeviceLinking:Enabled</c> is false, so a
    /// single flag disables per-install fingerprinting.
    /// </para>
    /// </summary>
    private string? ComputeFingerprintHash(AnalyticsSaltDto? saltResponse)
    {
        // A missing setting counts as enabled; only an explicit false turns fingerprinting off.
        var enabled = _config.GetValue<bool?>("Analytics:CrossDeviceLinking:Enabled") ?? true;
        if (!enabled) return null;

        var deviceClass = ResolveDeviceClass();          // mobile | tablet | web | tv | watch | unknown
        var locale = CultureInfo.CurrentCulture.Name;
        var browser = MapPlatformToUaFamily(DeviceInfo.Platform);
        // Without a server response the literal "device" fills the IP slot, so offline hashes
        // differ from online ones.
        var ipOctet = saltResponse?.ObservedIpFirstOctet ?? "device";
        // For example, "en-GB" gives "en"; an invariant culture's empty name gives an empty
        // prefix.
        var localePrefix = locale.Split('-', '_')[0].ToLowerInvariant();

        // Field order is part of the hash input; reordering changes every fingerprint.
        string[] parts = [browser, deviceClass, locale, ipOctet, localePrefix];
        var joined = string.Join("|", parts);

        // The salt falls back first to configuration, then to a built-in literal.
        var salt = saltResponse?.Salt
                   ?? _config["Analytics:FallbackHashSalt"]
                   ?? "garrelor-dev-fallback-salt-do-not-use-prod";

        var bytes = System.Text.Encoding.UTF8.GetBytes(joined + "|" + salt);
        // The result is always 64 hex characters, lowered to match the documented format.
        var hex = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes));
        return hex.ToLowerInvariant();
    }

    /// <summary>
    /// Maps <see cref="DevicePlatform"/> to a UA-family vocabulary
    /// (<c>Chrome</c>, <c>Safari</c>, <c>Edge</c>, <c>Other</c>): Android to Chrome,
    /// iOS and Mac Catalyst to Safari, WinUI to Edge.
    /// </summary>
    private static string MapPlatformToUaFamily(DevicePlatform platform)
    {
        if (platform == DevicePlatform.Android) return "Chrome";
        if (platform == DevicePlatform.iOS || platform == DevicePlatform.MacCatalyst) return "Safari";
        if (platform == DevicePlatform.WinUI) return "Edge";
        return "Other";
    }

    /// <summary>
    /// Maps MAUI <see cref="DeviceIdiom"/> to the analytics device-class vocabulary.
    /// </summary>
    private static string ResolveDeviceClass() => DeviceInfo.Idiom.ToString() switch
    {
        "Phone" => "mobile",
        "Tablet" => "tablet",
        "Desktop" => "web",
        "TV" => "tv",
        "Watch" => "watch",
        _ => "unknown",
    };

    private string LoadOrMintSessionToken()
    {
        var existing = Preferences.Default.Get<string>(PreferenceKey, string.Empty);
        // The null-forgiving operator is sound because IsNullOrEmpty has already excluded null.
        if (!string.IsNullOrEmpty(existing)) return existing!;

        // 48 bytes encode to exactly 64 base64 characters with no padding, so TrimEnd has nothing
        // to strip here.
        Span<byte> bytes = stackalloc byte[48];
        System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
        // Swapping + and / for - and _ makes the token URL-safe base64.
        var minted = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');

        Preferences.Default.Set(PreferenceKey, minted);
        _logger.LogInformation("MAUI analytics: minted new session token persisted to Preferences.");
        return minted;
    }
}
