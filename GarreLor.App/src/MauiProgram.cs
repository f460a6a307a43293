/*
 * Builds the MAUI app host. Sentry is set up first, with a BeforeSend filter that drops
 * Polly-logged events and known transport-failure noise. ConfigureBuilderForApp then registers the
 * services, loads the bundled JSON configuration, reports bad Auth0 or API settings, and wires the
 * named and typed HTTP clients with their handler chains. After Build(), a lifecycle breadcrumb
 * and a once-per-release boot beacon go to Sentry. Any exception during configuration or Build is
 * captured, flushed for up to two seconds and rethrown. The internal helpers at the end depend
 * only on their string input.
 */
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using Auth0.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Platforms.Windows;
using GarreLor.App.Services;
using GarreLor.App.Shared.Auth;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.AgeSignals;
using GarreLor.App.Shared.Services.Assistant;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.App.Shared.Services.Iap;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.App.Shared.Services.Theming;
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Google.Mobile;
using GarreLor.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.Http;
using Microsoft.Maui.Networking;
using Sentry;

namespace GarreLor.App;

public static class MauiProgram
{
    /// <summary>
    /// Sentry DSN passed to UseSentry below; internal, so it is visible across the assembly.
    /// </summary>
    internal const string SentryDsn = "https://examplePublicKey@o0.ingest.sentry.example/0";

    /// <summary>
    /// Sentry is configured outside the try block, so a failure inside ConfigureBuilderForApp or
    /// Build can still be captured and flushed.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                // Pages refer to this font by the alias OpenSansRegular, not by its file name.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        // Release is the installed version string, so events and the boot beacon are grouped by
        // app version. Traces are sampled at 10 percent. Screenshots, default PII and automatic
        // failed-request capture are all off.
        builder.UseSentry(options =>
        {
            options.Dsn = SentryDsn;
            options.Environment = "production";
            options.AttachScreenshot = false;
            options.Release = AppInfo.Current.VersionString;
            options.TracesSampleRate = 0.1;
            options.SendDefaultPii = false;
            options.AutoSessionTracking = true;
            options.CaptureFailedRequests = false;
            // Breadcrumbs for click-stream reconstruction between error events.
            options.IncludeTitleInBreadcrumbs = true;
            options.IncludeBackgroundingStateInBreadcrumbs = true;
            options.CreateElementEventsBreadcrumbs = true;
            // Drop Polly-emitted events at the global pipeline while leaving
            // GarreLor.* loggers intact.
            options.SetBeforeSend(sentryEvent =>
            {
                // The match is exact and ordinal, so only a logger named exactly Polly is dropped;
                // a name such as Polly.Other passes through to the checks below.
                if (string.Equals(sentryEvent.Logger, "Polly", StringComparison.Ordinal))
                {
                    return null;
                }

                // Connection failures and Polly breaker/timeout rejections logged by the API client
                // (or the error boundary) are transport noise, not defects.
                var logger = sentryEvent.Logger;
                // ToString includes the exception type names and any inner exceptions, so the
                // substring checks below also match wrapped exceptions.
                var ex = sentryEvent.Exception?.ToString();
                // Both a logger name and exception text are needed by the filters below; an event
                // lacking either is kept unchanged.
                if (string.IsNullOrEmpty(logger) || string.IsNullOrEmpty(ex))
                {
                    return sentryEvent;
                }

                // First filter: the API client or the Blazor ErrorBoundary logger, with Java
                // socket or IO exception types anywhere in the text. For example, an ErrorBoundary
                // event whose inner exception is Java.IO.IOException is dropped, while the same
                // exception under any other logger is kept.
                var isOkHttpSendBeforeConnected =
                    (string.Equals(logger, "GarreLor.App.Shared.Services.GarreLorApiClient", StringComparison.Ordinal)
                     || string.Equals(logger, "Microsoft.AspNetCore.Components.Web.ErrorBoundary", StringComparison.Ordinal))
                    && (ex.Contains("Java.Net.SocketException", StringComparison.Ordinal)
                        || ex.Contains("Java.IO.IOException", StringComparison.Ordinal));
                // Second filter: only the API client logger, with a Polly circuit-breaker, timeout
                // or execution-rejected exception anywhere in the exception text.
                var isPollyBrokenCircuitOrTimeout =
                    string.Equals(logger, "GarreLor.App.Shared.Services.GarreLorApiClient", StringComparison.Ordinal)
                    && (ex.Contains("Polly.CircuitBreaker.BrokenCircuitException", StringComparison.Ordinal)
                        || ex.Contains("Polly.Timeout.TimeoutRejectedException", StringComparison.Ordinal)
                        || ex.Contains("Polly.ExecutionRejectedException", StringComparison.Ordinal));
                // Returning null from BeforeSend discards the event; any event that matches
                // neither filter is sent unchanged.
                return isOkHttpSendBeforeConnected || isPollyBrokenCircuitOrTimeout ? null : sentryEvent;
            });
        });

        try
        {
            // Every registration has to be made here, before Build() creates the service provider
            // from the collection.
            ConfigureBuilderForApp(builder);
            // Exceptions thrown while building the provider also reach the catch below.
            var app = builder.Build();

            // The boot beacon runs after Build() so the preference-backed stamp can be read and written.
            SentrySdk.AddBreadcrumb(
                BootBeaconDecision.BuildMessage(AppInfo.Current.VersionString, "production"),
                "app.lifecycle");
            // The environment argument matches options.Environment above, so the beacon message
            // and the event metadata agree.
            EmitFirstLaunchBeacon("production");

            return app;
        }
        catch (Exception fatal)
        {
            // The flush is waited on synchronously for at most two seconds, so the captured event
            // can be sent before the rethrow leaves app startup.
            SentrySdk.CaptureException(fatal);
            SentrySdk.FlushAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
            throw;
        }
    }

    /// <summary>
    /// Emits the once-per-release boot beacon that confirms Sentry can deliver app-layer
    /// events before any real crash flows through. The decision logic lives in
    /// <see cref="BootBeaconDecision"/>; this method persists the stamp, fires the
    /// CaptureMessage, and swallows any failure with a breadcrumb so the beacon can never
    /// itself kill the app.
    /// </summary>
    private static void EmitFirstLaunchBeacon(string environment)
    {
        try
        {
            // Preferences-backed record of the last release for which a beacon was sent.
            var state = new PreferencesBootBeaconState();
            var currentRelease = AppInfo.Current.VersionString;

            // ShouldEmit compares the running version with the stored value; when it returns
            // false, nothing is sent and nothing is written.
            if (!BootBeaconDecision.ShouldEmit(currentRelease, state.LastBeaconedRelease))
            {
                return;
            }

            // Severity Info so the live-issue view can find it. The stamp is written
            // after the capture; if anything throws, the catch below records a
            // breadcrumb and the next launch tries again.
            SentrySdk.CaptureMessage(
                BootBeaconDecision.BuildMessage(currentRelease, environment),
                SentryLevel.Info);
            // StampFor derives the stored value from the release, and later launches pass that
            // value back to ShouldEmit.
            state.LastBeaconedRelease = BootBeaconDecision.StampFor(currentRelease);
        }
        catch (Exception postInitFailure)
        {
            // Only the exception type name is recorded, as a warning breadcrumb, so it rides along
            // on the next event Sentry sends.
            SentrySdk.AddBreadcrumb(
                "Boot beacon failed: " + postInitFailure.GetType().Name,
                "app.lifecycle",
                level: BreadcrumbLevel.Warning);
        }
    }

    /// <summary>
    /// Route that opens an asset from the app package, with a blocking wait on the async MAUI API;
    /// it is passed to BundledAssetLoader together with the base-directory route below.
    /// </summary>
    private static Stream? OpenPackageAsset(string assetName)
    {
        return FileSystem.OpenAppPackageFileAsync(assetName).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Route that looks for the asset as a plain file next to the app binaries, and returns null
    /// instead of throwing when the file is absent.
    /// </summary>
    private static Stream? OpenBaseDirectoryAsset(string assetName)
    {
        var installedPath = Path.Combine(AppContext.BaseDirectory, assetName);
        return File.Exists(installedPath) ? File.OpenRead(installedPath) : null;
    }

    /// <summary>
    /// Singletons are shared app-wide and scoped services get one instance per scope. Delegating
    /// handlers are transient because the HttpClient factory builds a new handler chain for each
    /// pipeline.
    /// </summary>
    private static void ConfigureBuilderForApp(MauiAppBuilder builder)
    {
        builder.Services.AddSingleton<IFormFactor, FormFactor>();
        // Gate mode and push prompts are registered with no-op and null implementations.
        builder.Services.AddSingleton<IGateModeProvider, NoOpGateModeProvider>();
        builder.Services.AddSingleton<IAppVersionService, MauiAppVersionService>();
        builder.Services.AddSingleton<IPlatformInfoService, MauiPlatformInfoService>();
        builder.Services.AddSingleton<IExternalUrlOpener, MauiExternalUrlOpener>();
        builder.Services.AddSingleton<IStoreReviewService, MauiStoreReviewService>();
        builder.Services.AddSingleton<IReviewPromptState, PreferencesReviewPromptState>();
        builder.Services.AddSingleton<IReviewPromptCoordinator, ReviewPromptCoordinator>();
        builder.Services.AddSingleton<IPushPromptCoordinator, NullPushPromptCoordinator>();
        builder.Services.AddSingleton<IWidgetDeepLinkService, WidgetDeepLinkService>();
        builder.Services.AddSingleton(TimeProvider.System);
        // Factory registration, so ApiReachabilitySignal receives the TimeProvider singleton
        // registered just above.
        builder.Services.AddSingleton(sp =>
        {
            var clock = sp.GetRequiredService<TimeProvider>();
            return new ApiReachabilitySignal(clock);
        });
        // The existing MAUI connectivity instance is registered as is, not constructed by the
        // container.
        builder.Services.AddSingleton<IConnectivity>(Connectivity.Current);
        builder.Services.AddSingleton<IPlatformNetworkSignal, MauiPlatformNetworkSignal>();
        builder.Services.AddSingleton<IConnectivityState, FusedConnectivityState>();
        // Connectivity state is shared app-wide, while each scope gets its own probe and reconnect
        // signal.
        builder.Services.AddScoped<IConnectivityProbe, ConnectivityProbe>();
        builder.Services.AddScoped<PageReconnectSignal>();
        builder.Services.AddSingleton<IBackupExclusion, NoOpBackupExclusion>();
        // Shared platform-seam state the Offline tab reads only through abstractions.
        builder.Services.AddSingleton<IOfflineStorePaths, MauiOfflineStorePaths>();
        builder.Services.AddSingleton<IOfflineStoreFactory, SqliteOfflineStoreFactory>();
        builder.Services.AddSingleton<IOfflineStoryCache, OfflineStoryCache>();
        builder.Services.AddScoped<OfflineHomeShelf>();
        // Bundled starter stories are read from the app package and surfaced through
        // IOfflineStoryCache like any downloaded story.
        builder.Services.AddSingleton<BundledStarterSet>(sp => new BundledStarterSet(
            (assetPath, _) => FileSystem.OpenAppPackageFileAsync(assetPath),
            sp.GetRequiredService<IOfflineStoryCache>(),
            sp.GetRequiredService<ILogger<BundledStarterSet>>()));
        builder.Services.AddSingleton<IStarterSetStamp, PreferencesStarterSetStamp>();
        builder.Services.AddSingleton<StarterSetRefresher>();
        // Sign-out hooks: the draft-sync hook is registered ahead of the offline purger.
        builder.Services.AddSingleton<ISignOutHook, DraftSyncSignOutHook>();
        builder.Services.AddSingleton<ISignOutHook, OfflineSignOutPurger>();
        builder.Services.AddSingleton<SignOutCoordinator>();
        builder.Services.AddScoped<OfflineStoryLoader>();
        builder.Services.AddSingleton<IAuthoringFlagStamp, PreferencesAuthoringFlagStamp>();
        builder.Services.AddScoped<IOfflineAuthoring, OfflineAuthoring>();
        builder.Services.AddScoped<IClientAnalyticsBootstrapper, MauiAnalyticsBootstrapper>();
        builder.Services.AddScoped<IThemeService, MauiThemeService>();
        builder.Services.AddScoped<ThemeSyncService>();
        builder.Services.AddScoped<ITourProgressService, TourProgressService>();
        builder.Services.AddScoped<IAiContentFilterService, MauiAiContentFilterService>();
        builder.Services.AddScoped<AiContentFilterSyncService>();
        builder.Services.AddScoped<SubscriptionEntitlementSyncService>();
        builder.Services.AddScoped<IReaderSettingsService, ReaderSettingsService>();
        builder.Services.AddReaderOrnamentServices();
        builder.Services.AddScoped<IAnonymousReadingProgressStore, AnonymousReadingProgressStore>();
        builder.Services.AddScoped<IPendingProgressWriteQueue, PendingProgressWriteQueue>();
        builder.Services.AddScoped<IReadingProgressService, ReadingProgressService>();
        builder.Services.AddScoped<IDraftPublishState, DraftPublishState>();
        builder.Services.AddScoped<IPublishAudioStepState, PublishAudioStepState>();
        builder.Services.AddScoped<IToastService, ToastService>();
        builder.Services.AddScoped<INotificationPoller, NotificationPoller>();
        builder.Services.AddScoped<IAnonIdProvider, JsAnonIdProvider>();
        builder.Services.AddScoped<IAssistantToolRegistry, AssistantToolRegistry>();
        // No auto-update channel here, so the What's New release service is a no-op.
        builder.Services.AddSingleton<IWindowsReleaseService, NoOpWindowsReleaseService>();
        builder.Services.AddScoped<ILiveNotificationClient, LiveNotificationClient>();
        builder.Services.AddScoped<IAudioEngine, NativeAudioEngine>();
        builder.Services.AddSingleton<IResumeStateStorage, PreferencesResumeStateStorage>();
        builder.Services.AddSingleton<IAudioResumeStore, AudioResumeStore>();
        builder.Services.AddScoped<IAudioPlayerState, AudioPlayerState>();
        builder.Services.AddScoped<INativeVoiceRecorder, MauiVoiceRecorder>();
        // The instance is built eagerly with a null argument and registered as a ready singleton.
        builder.Services.AddSingleton<IShareUrlService>(new ShareUrlService(null));

        // Builds that must not open external links get the blocked opener, so house-ad
        // CTA link-outs are dropped while the in-app house ad still renders.
        if (BuildChannel.AllowsHouseAdLinkOut)
        {
            builder.Services.AddSingleton<IExternalLinkOpener, MauiExternalLinkOpener>();
        }
        else
        {
            builder.Services.AddSingleton<IExternalLinkOpener, BlockedExternalLinkOpener>();
        }
        builder.Services.AddSingleton<IHouseAdClickBridge, HouseAdClickBridge>();
        builder.Services.AddSingleton<IConversionTracker, NoOpConversionTracker>();
        // Conversion and GA4 event tracking are registered as no-ops.
        builder.Services.AddSingleton<IGa4EventTracker, NoOpGa4EventTracker>();

        // The using declaration keeps this stream open until the method returns, which is after
        // configurationBuilder.Build() below has read it.
        using var appSettings = GarreLor.App.Shared.Services.BundledAssetLoader.OpenRequired(
                "appsettings.json",
                OpenPackageAsset,
                OpenBaseDirectoryAsset);

        // Later JSON sources override earlier ones key by key: appsettings.Local.json overrides
        // appsettings.json, and featureflags.json overrides both.
        var configurationBuilder = new ConfigurationBuilder()
            .AddJsonStream(appSettings);

        var localConfig = GarreLor.App.Shared.Services.BundledAssetLoader.OpenOptional(
            "appsettings.Local.json",
            OpenPackageAsset,
            OpenBaseDirectoryAsset);
        if (localConfig is not null)
        {
            configurationBuilder.AddJsonStream(localConfig);
        }

        var featureFlagsConfig = GarreLor.App.Shared.Services.BundledAssetLoader.OpenOptional(
            "featureflags.json",
            OpenPackageAsset,
            OpenBaseDirectoryAsset);

        if (featureFlagsConfig is not null)
        {
            configurationBuilder.AddJsonStream(featureFlagsConfig);
        }
        else
        {
            // A missing feature-flags file is reported as a warning and startup continues.
            SentrySdk.CaptureMessage(
                "Bundled asset 'featureflags.json' could not be opened by either the package route or the base-directory fallback — falling back to FeatureFlagsOptions defaults. The bundled-asset build step has most likely dropped the file.",
                SentryLevel.Warning);
        }

        // Build loads the JSON streams into memory, and only after that can the optional streams
        // be disposed.
        var config = configurationBuilder.Build();
        featureFlagsConfig?.Dispose();
        localConfig?.Dispose();

        // When featureflags.json is missing, this section holds only whatever FeatureFlags keys
        // the other JSON files supply, or none.
        builder.Services.Configure<FeatureFlagsOptions>(config.GetSection("FeatureFlags"));
        // Runtime flag provider feeding the snapshot that RuntimeAwareFeatureFlags is built from.
        builder.Services.AddSingleton<GarreLor.App.Services.MauiRuntimeFlagsProvider>();
        // Forwarding registration: IRuntimeFlagsSnapshotProvider resolves to the same
        // MauiRuntimeFlagsProvider singleton, not to a second instance.
        builder.Services.AddSingleton<IRuntimeFlagsSnapshotProvider>(sp =>
            sp.GetRequiredService<GarreLor.App.Services.MauiRuntimeFlagsProvider>());
        builder.Services.AddSingleton<IFeatureFlags, RuntimeAwareFeatureFlags>();
        builder.Services.AddSingleton<ISeasonalThemeProvider, MauiSeasonalThemeProvider>();
        // Runs synchronously during startup, and only when the configuration flag is set.
        RunOfflineStoreSelfTestIfRequested(config);

        // Each Auth0 value is checked on its own and reported as a separate error-level message
        // that quotes the received value, or (null). None of these checks stops startup.
        var auth0Domain = config["Auth0:Domain"];
        var auth0ClientId = config["Auth0:ClientId"];
        var auth0Audience = config["Auth0:Audience"];
        if (IsMissingOrAspireSentinel(auth0Domain))
        {
            SentrySdk.CaptureMessage(
                "Auth0:Domain is missing or the Aspire '-' sentinel (got '"
                + (auth0Domain ?? "(null)")
                + "'). The OIDC challenge will fail at the discovery hop. Re-run tools/auth0-keys/Set-Auth0Keys.ps1 to push the real tenant domain to GitHub Actions + Key Vault.",
                SentryLevel.Error);
        }

        if (IsMissingOrAspireSentinel(auth0ClientId))
        {
            SentrySdk.CaptureMessage(
                "Auth0:ClientId is missing or the Aspire '-' sentinel (got '"
                + (auth0ClientId ?? "(null)")
                + "'). The OIDC challenge will fail at the authorize hop.",
                SentryLevel.Error);
        }

        if (IsMissingOrAspireSentinel(auth0Audience))
        {
            SentrySdk.CaptureMessage(
                "Auth0:Audience is missing or the Aspire '-' sentinel (got '"
                + (auth0Audience ?? "(null)")
                + "'). Auth0Client returns an opaque /userinfo-scoped access_token instead of a JWT signed for the GarreLor API — every protected endpoint (favorite, follow, comment, my-rating, api-claims) will 401, and on Mac Catalyst the empty AccessToken slot triggers a SecureStorage null-throw that leaves the app in a sign-in loop. THIS IS THE MOST LIKELY ROOT CAUSE if signed-in users on iOS/Android/macOS see 'nothing happens' on every authenticated click.",
                SentryLevel.Error);
        }

        // Missing values are passed through as-is; they only matter if the user
        // actually tries to sign in.
        var oidcOptions = new Auth0ClientOptions
        {
            Domain = auth0Domain,
            ClientId = auth0ClientId,
            Scope = "openid profile email offline_access",
            RedirectUri = "garrelor://callback",
            PostLogoutRedirectUri = "garrelor://callback"
        };

        // This head uses its own browser implementation; its redirect URI replaces the defaults above.
        var embeddedBrowser = new SystemBrowser();
        // Login and logout both return to the browser's own redirect URI, and the same browser
        // instance is handed to the client.
        oidcOptions.RedirectUri = embeddedBrowser.RedirectUri;
        oidcOptions.PostLogoutRedirectUri = embeddedBrowser.RedirectUri;
        oidcOptions.Browser = embeddedBrowser;

        // The Auth0 client is built outside the container and registered as a ready instance.
        var auth0Client = new Auth0Client(oidcOptions);
        builder.Services.AddSingleton(auth0Client);
        builder.Services.AddSingleton<IAuthState, MauiAuth0StateService>();
        builder.Services.AddSingleton<IAppleSignInService, AppleSignInService>();

        // MAUI has no session-expiry banner.
        builder.Services.AddSingleton<ISessionExpiryState, NoOpSessionExpiryState>();
        builder.Services.AddSingleton<IClientTelemetry, MauiClientTelemetry>();
        builder.Services.AddScoped<ICultureService, CultureService>();
        builder.Services.AddSingleton<TrophyImageResolver>();
        // Merges the bundled JSON configuration into the host configuration, so services that read
        // IConfiguration see the same values used here.
        builder.Configuration.AddConfiguration(config);

        builder.Services.AddSingleton<IAdStoryContext, AdStoryContext>();
        // The concrete ad bridge and viewer-age source are registered once and forwarded to their
        // interfaces, so both names resolve to the same singleton.
        builder.Services.AddSingleton<MauiAdMobBridge>();
        builder.Services.AddSingleton<IAdMobBridge>(sp => sp.GetRequiredService<MauiAdMobBridge>());
        builder.Services.AddSingleton<IAdConsentService, MauiAdConsentService>();
        builder.Services.AddGarreLorAdsImpressionReporter(config);
        builder.Services.AddGarreLorAdsInstallBeaconToken();
        builder.Services.AddSingleton<AuthStateAdViewerAgeSource>();
        builder.Services.AddSingleton<IAdViewerAgeSource>(sp => sp.GetRequiredService<AuthStateAdViewerAgeSource>());
        builder.Services.AddGarreLorMobileAds(config);
        builder.Services.AddSingleton<AdMobAudienceCoordinator>();
        builder.Services.AddScoped<IAdvertisingConsent, MauiAdvertisingConsent>();

        // Handlers must be transient: the HttpClient factory needs a fresh handler instance for
        // each pipeline it builds.
        builder.Services.AddTransient<ApiReachabilityHandler>();
        builder.Services.AddTransient<TransportCancellationHandler>();

        // The token store is a singleton, while the bearer handler that reads tokens is created
        // per pipeline.
        builder.Services.AddSingleton<IAccessTokenStore, SecureStorageAccessTokenStore>();
        builder.Services.AddTransient<MauiBearerTokenHandler>();
        builder.Services.AddTransient<AcceptLanguageHandler>();
        // The factory lambda creates a new handler with the fixed platform value on each
        // resolution, so the handler stays transient.
        builder.Services.AddTransient(_ => new PlatformHeaderHandler("maui"));
        // Channel header, same scope as the Platform header above.
        builder.Services.AddTransient(_ => new ChannelHeaderHandler(BuildChannel.DistributionIdentity));
        // The same BuildChannel identity feeds both the channel request header and the channel
        // provider.
        builder.Services.AddSingleton<IDistributionChannelProvider>(
            new DistributionChannelProvider(BuildChannel.DistributionIdentity));

        builder.Services.AddTransient<AgeBracketHandler>();

        // Configured ApiBaseUrl, falling back to a localhost default.
        var apiBaseUrl = ResolveApiBaseUrl(config["ApiBaseUrl"]);
        // A static call, so media URLs use the same base URL as every HttpClient registered below.
        GarreLor.App.Shared.Services.MediaUrlResolver.Configure(apiBaseUrl);

        // No delegating handlers are attached, so these requests carry no bearer token or platform
        // headers.
        builder.Services.AddHttpClient("AdsRuntimeConfigClient", client =>
        {
            client.BaseAddress = new Uri(apiBaseUrl);
            // Pin the ads runtime-config GET to the network so a cached response
            // cannot serve a stale config.
            client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        });

        // Revenue-share impression reporter: bearer token plus install-beacon header.
        builder.Services.AddHttpClient("GarreLor.Ads.RevenueShareImpressions", client =>
            {
                client.BaseAddress = new Uri(apiBaseUrl);
            })
            .AddHttpMessageHandler<MauiBearerTokenHandler>()
            .AddHttpMessageHandler<InstallBeaconTokenHandler>();
        // Only a base address is set; this client has no handlers.
        builder.Services.AddHttpClient("GarreLor.Ads.InstallBeaconToken", client =>
        {
            client.BaseAddress = new Uri(apiBaseUrl);
        });

        // A localhost API base URL in a shipped build means the bundled default leaked
        // into the published bundle; report it instead of failing silently.
        if (LooksLikeLocalhost(apiBaseUrl))
        {
            // For example, a missing ApiBaseUrl resolves to the loopback placeholder,
            // LooksLikeLocalhost sees the host localhost, and this error is sent; startup
            // continues.
            SentrySdk.CaptureMessage(
                "MauiProgram: ApiBaseUrl resolved to " + apiBaseUrl
                + " in a Release build — the bundled appsettings.json default leaked into the "
                + "published bundle. Verify release.yml 'Inject API Base URL into appsettings' step ran for this build.",
                SentryLevel.Error);
        }

        // Handlers run outer to inner in the order they are added: reachability, bearer token,
        // language, platform, channel, age bracket, then the resilience pipeline, transport
        // cancellation and the primary handler. The header handlers sit outside the resilience
        // handler, so they run once per logical call, and retries reuse the already decorated
        // request.
        var apiClientBuilder = builder.Services.AddHttpClient<IGarreLorApiClient, GarreLorApiClient>(client =>
        {
            client.BaseAddress = new Uri(apiBaseUrl);
        })
        .AddHttpMessageHandler<ApiReachabilityHandler>()
        .AddHttpMessageHandler<MauiBearerTokenHandler>()
        .AddHttpMessageHandler<AcceptLanguageHandler>()
        .AddHttpMessageHandler<PlatformHeaderHandler>()
        .AddHttpMessageHandler<ChannelHeaderHandler>()
        .AddHttpMessageHandler<AgeBracketHandler>();
        // Standard resilience pipeline with the retry policy adjusted for unsafe HTTP methods.
        apiClientBuilder.AddStandardResilienceHandler()
            .Configure((opts, sp) => UnsafeHttpMethodRetry.Apply(
                opts.Retry,
                "garrelor-api (maui)",
                sp.GetRequiredService<ILoggerFactory>().CreateLogger("GarreLor.Http.UnsafeMethodRetry")));
        // Added after the resilience handler, so it runs on every attempt, inside retries and the
        // attempt timeout.
        apiClientBuilder.AddHttpMessageHandler<TransportCancellationHandler>();
        // The primary handler decompresses gzip and Brotli responses automatically; deflate is not
        // enabled.
        apiClientBuilder.ConfigurePrimaryHttpMessageHandler(() =>
        {
            var clientHandler = new HttpClientHandler();
            clientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Brotli;
            return clientHandler;
        });

        // A dedicated client for whole-file personal data export downloads: a generous
        // timeout and no resilience handler, so a failed download surfaces as a normal
        // exception instead of silently re-downloading.
        builder.Services.AddHttpClient("personal-data-export", client =>
            {
                client.BaseAddress = new Uri(apiBaseUrl);
                // Five minutes replaces the HttpClient default of 100 seconds. This chain has no
                // platform, channel, age-bracket or reachability handler.
                client.Timeout = TimeSpan.FromMinutes(5);
            })
            .AddHttpMessageHandler<MauiBearerTokenHandler>()
            .AddHttpMessageHandler<AcceptLanguageHandler>()
            .AddHttpMessageHandler<TransportCancellationHandler>();

        // A dedicated client for uploads: same reasoning as the export client above, a
        // generous timeout and no resilience handler, so a failed upload surfaces as a
        // normal exception the caller can offer to retry.
        builder.Services.AddHttpClient("garrelor-api-upload", client =>
            {
                // Same timeout as the export client, plus platform and channel headers, but no
                // age-bracket or reachability handler.
                client.BaseAddress = new Uri(apiBaseUrl);
                client.Timeout = TimeSpan.FromMinutes(5);
            })
            .AddHttpMessageHandler<MauiBearerTokenHandler>()
            .AddHttpMessageHandler<AcceptLanguageHandler>()
            .AddHttpMessageHandler<PlatformHeaderHandler>()
            .AddHttpMessageHandler<ChannelHeaderHandler>()
            .AddHttpMessageHandler<TransportCancellationHandler>();

        // Dedicated client for small mutation requests with its own timeout and no
        // resilience handler.
        builder.Services.AddHttpClient(
                "garrelor-api-mutation",
                client =>
                {
                    client.BaseAddress = new Uri(apiBaseUrl);
                    // The timeout is a constant defined on GarreLorApiClient, not a value from
                    // configuration.
                    client.Timeout = GarreLorApiClient.MutationClientTimeout;
                })
            .AddHttpMessageHandler<MauiBearerTokenHandler>()
            .AddHttpMessageHandler<AcceptLanguageHandler>()
            .AddHttpMessageHandler<PlatformHeaderHandler>()
            .AddHttpMessageHandler<ChannelHeaderHandler>()
            .AddHttpMessageHandler<AgeBracketHandler>()
            .AddHttpMessageHandler<TransportCancellationHandler>()
            .ConfigurePrimaryHttpMessageHandler(() =>
            {
                var clientHandler = new HttpClientHandler();
                clientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Brotli;
                return clientHandler;
            });

        // Text-check client with its own timeout so a hung check does not block the
        // author. Mirrors the mutation client's primary handler (no resilience handler).
        builder.Services.AddHttpClient(
                "garrelor-api-text-check",
                client =>
                {
                    client.BaseAddress = new Uri(apiBaseUrl);
                    // Also a constant on GarreLorApiClient; the chain and primary handler match
                    // the mutation client's.
                    client.Timeout = GarreLorApiClient.TextCheckClientTimeout;
                })
            .AddHttpMessageHandler<MauiBearerTokenHandler>()
            .AddHttpMessageHandler<AcceptLanguageHandler>()
            .AddHttpMessageHandler<PlatformHeaderHandler>()
            .AddHttpMessageHandler<ChannelHeaderHandler>()
            .AddHttpMessageHandler<AgeBracketHandler>()
            .AddHttpMessageHandler<TransportCancellationHandler>()
            .ConfigurePrimaryHttpMessageHandler(() =>
            {
                var clientHandler = new HttpClientHandler();
                clientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Brotli;
                return clientHandler;
            });

        // IAP diagnostics: the sink turns diagnostic events into Sentry output.
        builder.Services.AddSingleton<IIapDiagnosticsSink, SentryIapDiagnosticsSink>();
        // Diagnostics are tagged with a fixed store name and the running version string.
        builder.Services.AddSingleton<IIapDiagnostics>(sp => new IapDiagnostics(
            sp.GetRequiredService<IIapDiagnosticsSink>(),
            "GooglePlay",
            AppInfo.Current.VersionString));
        // Required by the di helper that wraps the purchase bridge registered next.
        builder.Services.AddSingleton<IAppForegroundState, MauiAppForegroundState>();

        // The fallback purchase bridge is always wrapped in the diagnostics bridge.
        builder.Services.AddSingleton<IIapPurchaseBridge>(sp => di(sp, new FallbackIapPurchaseBridge(
            sp.GetRequiredService<ILogger<FallbackIapPurchaseBridge>>())));

        builder.Services.AddSingleton<IStoreAgeSignalProvider, GarreLor.App.Platforms.Windows.WindowsStoreAgeSignalProvider>();
        builder.Services.AddSingleton<StoreAgeSignal>();
        // Forwarding registration: IStoreAgeSignal resolves to the same StoreAgeSignal singleton.
        builder.Services.AddSingleton<IStoreAgeSignal>(sp => sp.GetRequiredService<StoreAgeSignal>());

        builder.Services.AddSingleton<ISocialFeatureGate, GarreLor.App.Shared.Services.AgeSignals.SocialFeatureGate>();

        builder.Services.AddSingleton<IExternalCheckoutPolicy, GarreLor.App.Shared.Services.ExternalCheckoutAllowedPolicy>();
        builder.Services.AddSingleton<IMarketplacePaymentPolicy, GarreLor.App.Shared.Services.MarketplacePaymentAllowedPolicy>();

        builder.Services.AddSingleton<IAnalyticsConsent, FirebaseAnalyticsService>();

        // OneSignal push wiring.
        builder.Services.AddSingleton<OneSignalPushClientBinder>();
        builder.Services.AddSingleton<INativePushPermission, OneSignalNativePushPermission>();

        builder.Services.AddSingleton<IAssistantVoiceCapability, MauiAssistantVoiceCapability>();

        builder.Services.AddScoped<ICreditPurchasePlatform, NativeCreditPurchasePlatform>();
        // A singleton, while the purchase platform above is scoped, one per scope.
        builder.Services.AddSingleton<PurchaseDrainCoordinator>();

        builder.Services.AddScoped<IDeliveryAudioSource, MauiDeliveryAudioSource>();

        // A named client with no configuration: no base address and no handlers, so its requests
        // need absolute URLs.
        builder.Services.AddHttpClient("offline-covers");
        builder.Services.AddScoped<IOfflineCoverStore, MauiOfflineCoverStore>();
        builder.Services.AddScoped<IOfflineDraftStore, MauiOfflineDraftStore>();
        builder.Services.AddScoped<IDraftSyncEngine, DraftSyncEngine>();
        // Sync status is a singleton shared across scopes, while the draft stores and the sync
        // engine are scoped.
        builder.Services.AddSingleton<IDraftSyncStatus, DraftSyncStatus>();

        builder.Services.AddSingleton<DraftSyncReconnectTrigger>();
        builder.Services.AddSingleton<OpenDraftRegistry>();

        builder.Services.AddSingleton<IOfflineAudioStore, MauiOfflineAudioStore>();
        builder.Services.AddScoped<IOfflineDownloadManager, OfflineDownloadManager>();
        builder.Services.AddSingleton<IOfflineEntitlementStore, MauiOfflineEntitlementStore>();
        builder.Services.AddSingleton<INetworkPolicy, MauiNetworkPolicy>();

        builder.Services.AddLocalization();
        // Registers the services the BlazorWebView control needs to host the Razor UI.
        builder.Services.AddMauiBlazorWebView();
    }

    /// <summary>
    /// Opt-in diagnostic seam: when Offline:RunStoreSelfTest is true in the host
    /// configuration, runs the offline store self-test and reports the result to the
    /// console and Sentry. Keep it off outside diagnostic sessions.
    /// </summary>
    private static void RunOfflineStoreSelfTestIfRequested(IConfiguration hostConfiguration)
    {
        // GetValue<bool> returns false when the key is absent, so the self-test stays off unless
        // configuration sets it to true.
        if (!hostConfiguration.GetValue<bool>("Offline:RunStoreSelfTest"))
        {
            return;
        }

        var selfTestRoot = MauiOfflineStorePaths.RootFor(null);
        // The async self-test is waited on synchronously and blocks startup until it finishes.
        var selfTestResult = OfflineStoreSelfTest.RunAsync(selfTestRoot, default).GetAwaiter().GetResult();
        Console.WriteLine("[offline-selftest] " + selfTestResult.Detail);
        // The same detail text goes to both the console and Sentry, at Info level on success and
        // Error level on failure.
        SentrySdk.CaptureMessage(
            "[offline-selftest] " + selfTestResult.Detail,
            selfTestResult.Succeeded ? SentryLevel.Info : SentryLevel.Error);
        // When the result carries an exception, it is captured as well, so its stack trace reaches
        // Sentry alongside the message.
        if (selfTestResult.Error is not null)
        {
            SentrySdk.CaptureException(selfTestResult.Error);
        }
    }

    /// <summary>Empty/whitespace, or one of the placeholders "-" and "__UNSET__".</summary>
    internal static bool IsMissingOrAspireSentinel(string? value)
    {
        // Example: null, an empty string or all spaces return true, as do exactly "-" and
        // "__UNSET__". " - " with surrounding spaces returns false, because the pattern match is
        // exact.
        return string.IsNullOrWhiteSpace(value)
            || value is "-" or "__UNSET__";
    }

    /// <summary>
    /// Wraps the given bridge in DiagnosticIapPurchaseBridge, resolving IIapDiagnostics and
    /// IAppForegroundState from the provider and passing null as the third argument.
    /// </summary>
    internal static IIapPurchaseBridge di(IServiceProvider sp, IIapPurchaseBridge inner)
    {
        return new DiagnosticIapPurchaseBridge(inner, sp.GetRequiredService<IIapDiagnostics>(), null, sp.GetRequiredService<IAppForegroundState>());
    }

    /// <summary>
    /// Returns the configured API base URL, or a localhost default when it is empty
    /// or whitespace.
    /// </summary>
    internal static string ResolveApiBaseUrl(string? configured)
    {
        const string loopbackPlaceholder = "https://localhost:7241";
        // Example: null or "   " gives the loopback placeholder; any other value is returned
        // unchanged, and the new Uri calls in ConfigureBuilderForApp then parse it.
        return string.IsNullOrWhiteSpace(configured) ? loopbackPlaceholder : configured;
    }

    /// <summary>
    /// True when the URL is unset or pointed at a localhost/loopback address; a
    /// syntactically garbled value returns false.
    /// </summary>
    internal static bool LooksLikeLocalhost(string? apiBaseUrl)
    {
        // Null or whitespace counts as localhost, because ResolveApiBaseUrl would fall back to the
        // loopback placeholder for it.
        if (string.IsNullOrWhiteSpace(apiBaseUrl))
        {
            return true;
        }

        // Only absolute URIs are inspected; a bare value such as "api" fails TryCreate and returns
        // false.
        if (!Uri.TryCreate(apiBaseUrl, UriKind.Absolute, out var uri))
        {
            // A syntactically garbled value is a different failure mode and not what
            // this check exists to catch.
            return false;
        }

        var host = uri.Host;
        return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
            || string.Equals(host, "127.0.0.1", StringComparison.Ordinal)
            || string.Equals(host, "10.0.2.2", StringComparison.Ordinal)
            || string.Equals(host, "[::1]", StringComparison.Ordinal);
    }
}
