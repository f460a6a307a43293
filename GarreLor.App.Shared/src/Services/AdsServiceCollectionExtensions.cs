using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Advertica.Web;
using GarreLor.Ads.Google.Mobile;
using GarreLor.Ads.Google.Web;
using GarreLor.Ads.House.Web;
using GarreLor.Ads.MediaNet.Web;
using GarreLor.Ads.Meta.Mobile;
using GarreLor.Ads.PropellerAds.Web;
using GarreLor.Ads.Samples.Audio;
using GarreLor.Ads.Samples.Mobile;
using GarreLor.Ads.Samples.Web;
using GarreLor.Ads.Unity.Mobile;
using GarreLor.Ads.Vast.Audio;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The two host registrations — the Blazor Web App ([<c>AddGarreLorWebAds</c>]) and the MAUI
/// apps ([<c>AddGarreLorMobileAds</c>]) — both flow through here so a AddGarreLor*Ads() call is
/// one line.
///
/// The web host registers every web display provider; the mobile host registers the one display
/// provider named in configuration. Both hosts register Samples + VAST audio.
/// </summary>
public static class AdsServiceCollectionExtensions
{
    /// <summary>
    /// Registers the web host's ads: every web display provider, the state singletons, the
    /// DB-backed runtime sources and the audio providers chosen by Ads:Web:Audio.
    /// </summary>
    public static IServiceCollection AddGarreLorWebAds(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // AddGarreLorAdsCore runs first; the explicit registrations below follow it.
        services.AddGarreLorAdsCore(configuration);

        // The logged-in flag the renderers gate ads behind.
        services.AddScoped<IAdAudience, AuthStateAdAudience>();

        // Register every display provider available on the web host.
        services.AddSampleWebAdProvider(configuration);
        // Unlike the mobile host, the web host registers all of these at once; the configured
        // provider name plays no part in which ones exist here.
        services.AddGoogleAdSenseAdProvider(configuration);
        services.AddMediaNetAdProvider(configuration);
        services.AddPropellerAdsAdProvider(configuration);
        services.AddAdverticaAdProvider();
        services.AddHouseAdProvider();

        // State + dynamic services. TryAdd* so a host that wires a state separately wins.
        services.TryAddSingleton(TimeProvider.System);
        // TryAddSingleton keeps any registration already present, so these states are shared for
        // the app's lifetime and are not duplicated if the mobile path or another caller already
        // added them.
        services.TryAddSingleton<IHouseAdState, HouseAdState>();
        services.TryAddSingleton<IAdverticaSlotState, AdverticaSlotState>();
        services.TryAddSingleton<IAdverticaZoneState, AdverticaZoneState>();
        services.TryAddSingleton<IAdsRuntimeConfigState, AdsRuntimeConfigState>();
        services.TryAddSingleton<IAdSenseSlotState, AdSenseSlotState>();
        services.TryAddSingleton<IMonetagZoneState, MonetagZoneState>();
        services.TryAddSingleton<IAdMobUnitState, AdMobUnitState>();
        services.AddScoped<IDisplayAdService, DynamicDisplayAdService>();

        // Runtime sources: the options-based AdSense source stays registered beside the DB source.
        services.AddScoped<OptionsAdSenseRuntimeSource>();
        // Added after the options source, so resolving IAdSenseRuntimeSource yields the DB source
        // while the options source stays resolvable by its concrete type.
        services.AddScoped<IAdSenseRuntimeSource, DbAdSenseRuntimeSource>();

        services.AddScoped<IAdverticaRuntimeSource, DbAdverticaRuntimeSource>();

        services.AddScoped<IHouseAdSource, DbHouseAdSource>();

        // Only the Audio key of this section is read here; a missing key passes null, which
        // selects Samples.
        var audio = configuration.GetSection("Ads:Web");
        RegisterAudioProviders(services, configuration, audio["Audio"]);

        return services;
    }

    /// <summary>
    /// Registers the mobile host's ads: one display provider picked by Ads:Mobile:Display, AdMob
    /// runtime state, house ads, a chained display service and audio.
    /// </summary>
    public static IServiceCollection AddGarreLorMobileAds(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddGarreLorAdsCore(configuration);

        // Audience gate.
        services.AddScoped<IAdAudience, AuthStateAdAudience>();

        // Register the display provider configured for the mobile host.
        var mobileAds = configuration.GetSection("Ads:Mobile");
        // A missing Display key falls back to "Samples", which matches no named case and so
        // registers the sample mobile provider.
        var activeDisplayProvider = mobileAds["Display"] ?? "Samples";
        RegisterDisplayProvider(services, configuration, activeDisplayProvider, isMobile: true);

        // Runtime state and sources for the mobile host.
        services.TryAddSingleton(TimeProvider.System);
        services.TryAddSingleton<IAdsRuntimeConfigState, AdsRuntimeConfigState>();
        services.TryAddSingleton<IAdMobUnitState, AdMobUnitState>();
        services.AddScoped<OptionsAdMobRuntimeSource>();
        services.AddScoped<IAdMobRuntimeSource, DbAdMobRuntimeSource>();
        // Cold-cache priming and AdMob runtime readiness.
        services.TryAddSingleton<IColdCachePrimer, ColdCachePrimer>();
        services.TryAddSingleton<IColdCachePrimeProbe, ApiReachabilityPrimeProbe>();
        services.TryAddSingleton<IAdMobRuntimeReadiness, AdMobRuntimeReadiness>();
        services.TryAddSingleton<IAdSenseSlotState, AdSenseSlotState>();
        services.TryAddSingleton<IMonetagZoneState, MonetagZoneState>();
        services.TryAddSingleton<IAdverticaSlotState, AdverticaSlotState>();
        services.TryAddSingleton<IAdverticaZoneState, AdverticaZoneState>();
        services.TryAddSingleton<IHouseAdState, HouseAdState>();
        // A single instance built with null is registered only when no IShareUrlService exists
        // yet; the house ad provider below reads its BaseUrl at resolve time.
        services.TryAddSingleton<IShareUrlService>(new ShareUrlService(null));
        services.AddHouseAdProvider(sp => sp.GetRequiredService<IShareUrlService>().BaseUrl);
        services.AddScoped<IHouseAdSource, DbHouseAdSource>();
        services.AddScoped<IHouseAdImpressionSink, HttpHouseAdImpressionSink>();
        services.TryAddSingleton<IAppWebAdsPolicy, AppWebAdsPolicy>();
        services.TryAddSingleton<IRuntimeFlagsSnapshotProvider, NullRuntimeFlagsSnapshotProvider>();
        // GetService allows the AdMob service to be absent when another display provider was
        // configured; the house ad service and policy are required.
        services.AddScoped<IDisplayAdService>(sp => new ChainedDisplayAdService(
            sp.GetService<GoogleAdMobAdService>(),
            sp.GetRequiredService<HouseAdService>(),
            sp.GetRequiredService<IAppWebAdsPolicy>()));

        // Audio is registered last, so its TryAdd calls for TimeProvider and the runtime config
        // state find the ones added above and add nothing new.
        RegisterAudioProviders(services, configuration, mobileAds["Audio"]);

        return services;
    }

    /// <summary>
    /// Registers Samples (default), VAST, and the dynamic audio services that route between them.
    ///
    /// The <paramref name="configuredProvider"/> token is the configured audio key (Ads:Web:Audio
    /// or Ads:Mobile:Audio). VAST, GAM, GoogleAdManager, Triton and AdSwizz select VAST;
    /// anything else -> Samples.
    /// </summary>
    private static void RegisterAudioProviders(IServiceCollection services, IConfiguration configuration, string? configuredProvider)
    {
        // The tag is computed once at registration and captured by both factories below, so
        // changing the audio key needs a restart to change the bootstrap tag.
        var bootstrap = NormaliseAudioProvider(configuredProvider);

        // Sample mock — always registered (default + fallback).
        services.AddSampleAudioAdProvider(configuration);

        // VAST provider + runtime config state.
        services.AddVastAudioAdProvider(configuration);
        // Repeated from the host methods so this helper still registers a clock and runtime state
        // if called on its own; TryAdd makes the repeat harmless.
        services.TryAddSingleton(TimeProvider.System);
        services.TryAddSingleton<IAdsRuntimeConfigState, AdsRuntimeConfigState>();

        // Dynamic services, constructed with the bootstrap provider tag.
        services.AddScoped<IAudioAdService>(sp =>
            new DynamicAudioAdService(
                sp.GetRequiredService<IAdsRuntimeConfigState>(),
                sp,
                sp.GetRequiredService<ILogger<DynamicAudioAdService>>(),
                bootstrap));
        // Receives the same bootstrap tag as the audio service, so playback and impression
        // tracking start on the same provider.
        services.AddScoped<IAudioAdImpressionTracker>(sp =>
            new DynamicAudioAdImpressionTracker(
                sp,
                sp.GetRequiredService<IAdsRuntimeConfigState>(),
                sp.GetRequiredService<ILogger<DynamicAudioAdImpressionTracker>>(),
                bootstrap));

        // Consent defaults to denied unless the host registers its own.
        services.TryAddScoped<IAdvertisingConsent, DeniedAdvertisingConsent>();

        // TryAdd so a host that pre-registers its own options source wins.
        services.TryAddScoped<OptionsVastAudioRuntimeSource>();
        // Plain AddScoped, so this DB source becomes the last IVastAudioRuntimeSource registration
        // and is the one resolved.
        services.AddScoped<IVastAudioRuntimeSource, DbVastAudioRuntimeSource>();
    }

    /// <summary>
    /// Maps an Ads:Web:Audio/Ads:Mobile:Audio token -> the tag the
    /// DynamicAudioAdService is constructed with. Unknown -> Samples. VAST/GAM/GoogleAdManager/
    /// Triton/AdSwizz (case-insensitive) all select Vast.
    /// </summary>
    private static string NormaliseAudioProvider(string? provider)
    {
        // Null, blank and padded values are folded first, so " VAST " and null give "Vast" and
        // "Samples".
        var tag = (provider ?? string.Empty).Trim().ToLowerInvariant();
        return tag switch
        {
            "vast" or "gam" or "googleadmanager" or "triton" or "adswizz" => "Vast",
            _ => "Samples",
        };
    }

    /// <summary>Registers AdSense, AdMob, Audience Network, Unity, Media.net, PropellerAds, Advertica, or Samples (default).</summary>
    private static void RegisterDisplayProvider(
        IServiceCollection services,
        IConfiguration configuration,
        string provider,
        bool isMobile)
    {
        // Matching is case-insensitive and ignores surrounding spaces; any unrecognised name,
        // including a typo, silently becomes the sample provider.
        switch (provider.Trim().ToLowerInvariant())
        {
            case "google" or "adsense":
                services.AddGoogleAdSenseAdProvider(configuration);
                break;
            case "admob":
                services.AddGoogleAdMobAdProvider(configuration);
                break;
            case "meta" or "facebook" or "audiencenetwork":
                services.AddMetaAudienceNetworkAdProvider(configuration);
                break;
            case "unity":
                services.AddUnityAdsAdProvider(configuration);
                break;
            case "medianet" or "media.net":
                services.AddMediaNetAdProvider(configuration);
                break;
            case "propeller" or "propellerads":
                services.AddPropellerAdsAdProvider(configuration);
                break;
            case "advertica":
                services.AddAdverticaAdProvider();
                break;
            default:
                // isMobile only picks which sample provider is the fallback; the named providers
                // are the same for both hosts.
                if (isMobile) services.AddSampleMobileAdProvider(configuration);
                else services.AddSampleWebAdProvider(configuration);
                break;
        }
    }
}
