/*
 * Builds a bUnit host that renders the app's Routes component with the shared app services, one
 * desktop object for every platform seam, and the real API client over an in-process handler.
 * Tests fill _answers with JSON keyed by request path before rendering, then read _seen for the
 * calls the page made. Unmatched paths answer 404 with an empty body. Tests that need other
 * implementations add them to _ctx.Services after construction and before resolving anything, as
 * the sign-out test does.
 */
using System.Net;
using System.Text;
using Bunit;
using GarreLor.Ads.Abstractions;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Assistant;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// The app as the page tests render it: a bUnit context (JS interop in loose mode) with GarreLor.App.Shared's own
/// service implementations, the app's dev-mock sign-in, the platform seams of a desktop head and the
/// GarreLor API client against a local handler that answers <see cref="_answers"/> JSON by path
/// (404 for anything else) and records every request in <see cref="_seen"/>.
/// </summary>
internal sealed class AppPageHost : IAsyncDisposable
{
    /// <summary>
    /// Exposed so tests can add or override registrations on its Services.
    /// </summary>
    internal readonly BunitContext _ctx = new();
    /// <summary>
    /// Keys are matched against the request's AbsolutePath, ignoring case, so query strings play no
    /// part in choosing an answer.
    /// </summary>
    internal readonly Dictionary<string, string> _answers = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Each entry is the HTTP method, a space, and the path with its query string.
    /// </summary>
    internal readonly List<string> _seen = new();

    /// <param name="flags">The app's feature flags; <see cref="StaticFeatureFlags"/> with its defaults when null.</param>
    public AppPageHost(IFeatureFlags? flags = null)
    {
        // In loose mode, JS interop calls that have no setup return default values instead of
        // failing the render.
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Registers bUnit's persistent component state, so components that use
        // PersistentComponentState can resolve it.
        _ctx.AddBunitPersistentComponentState();
        var s = _ctx.Services;
        s.AddLogging();
        s.AddLocalization();
        // An empty configuration: AddGarreLorMobileAds and every service that reads IConfiguration
        // see no keys.
        var config = new ConfigurationBuilder().Build();
        s.AddSingleton<IConfiguration>(config);
        s.AddSingleton(TimeProvider.System);
        // The typed client and the ads-config named client each get their own LocalApi over the
        // same two collections. Their requests therefore answer from one set of paths and record
        // into one list. Nothing listens on the loopback address, because the handler replaces the
        // network.
        s.AddHttpClient<IGarreLorApiClient, GarreLorApiClient>(c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new LocalApi(_answers, _seen));
        s.AddHttpClient(AdsRuntimeConfigState.HttpClientName, c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new LocalApi(_answers, _seen));
        s.AddGarreLorMobileAds(config);

        // Platform seams the app head supplies.
        var desktop = new Desktop();
        // The same Desktop instance is registered under all seven seams, so every platform
        // question gets consistent answers.
        s.AddSingleton<IFormFactor>(desktop);
        s.AddSingleton<IPlatformInfoService>(desktop);
        s.AddSingleton<IAppVersionService>(desktop);
        s.AddSingleton<IExternalUrlOpener>(desktop);
        s.AddSingleton<IAiContentFilterService>(desktop);
        s.AddSingleton<IStoreReviewService>(desktop);
        s.AddSingleton<IPlatformNetworkSignal>(desktop);

        // GarreLor.App.Shared's own implementations.
        s.AddSingleton<IAuthState, AuthStateService>();
        s.AddSingleton<IReviewPromptState, InMemoryReviewPromptState>();
        s.AddSingleton<IReviewPromptCoordinator, ReviewPromptCoordinator>();
        s.AddSingleton<IGateModeProvider, NoOpGateModeProvider>();
        s.AddSingleton<ISessionExpiryState, NoOpSessionExpiryState>();
        s.AddSingleton<IRuntimeFlagsSnapshotProvider, NullRuntimeFlagsSnapshotProvider>();
        // With no flags given, the container builds StaticFeatureFlags with its defaults.
        // Otherwise the given object itself becomes the singleton.
        if (flags is null) s.AddSingleton<IFeatureFlags, StaticFeatureFlags>();
        else s.AddSingleton(flags);
        s.AddSingleton<IClientTelemetry, NoOpClientTelemetry>();
        s.AddSingleton<IWidgetDeepLinkService, NoOpWidgetDeepLinkService>();
        s.AddSingleton<IExternalCheckoutPolicy, ExternalCheckoutAllowedPolicy>();
        s.AddScoped<IClientAnalyticsBootstrapper, NoOpClientAnalyticsBootstrapper>();
        s.AddScoped<IThemeService, ThemeService>();
        s.AddScoped<ITourProgressService, TourProgressService>();
        s.AddScoped<IToastService, ToastService>();
        s.AddScoped<INotificationPoller, NotificationPoller>();
        s.AddScoped<ILiveNotificationClient, LiveNotificationClient>();
        s.AddScoped<ICultureService, CultureService>();
        s.AddScoped<IAudioPlayerState, AudioPlayerState>();
        s.AddScoped<IAssistantToolRegistry, AssistantToolRegistry>();
        s.AddScoped<IOfflineStoryCache, NoOpOfflineStoryCache>();
        s.AddScoped<IOfflineAudioStore, NoOpOfflineAudioStore>();
        s.AddScoped<IOfflineDownloadManager, NoOpOfflineDownloadManager>();
        // Advertising consent reads as denied for every page rendered here.
        s.AddScoped<IAdvertisingConsent, DeniedAdvertisingConsent>();
        s.AddScoped<IAudioEngine, JsAudioEngine>();
        s.AddSingleton<IResumeStateStorage, NoOpResumeStateStorage>();
        s.AddSingleton<IAudioResumeStore, AudioResumeStore>();
        s.AddScoped<IAnonIdProvider, JsAnonIdProvider>();
        s.AddSingleton<IShareUrlService>(new ShareUrlService(null));
        s.AddScoped<IAnonymousReadingProgressStore, AnonymousReadingProgressStore>();
        s.AddScoped<IPendingProgressWriteQueue, PendingProgressWriteQueue>();
        s.AddScoped<IReadingProgressService, ReadingProgressService>();
        s.AddSingleton<ApiReachabilitySignal>();
        s.AddSingleton<IConnectivityState, FusedConnectivityState>();
        s.AddScoped<OfflineHomeShelf>();
        s.AddScoped<IOfflineCoverStore, NoOpOfflineCoverStore>();
        s.AddScoped<OfflineStoryLoader>();
        s.AddScoped<IReaderSettingsService, ReaderSettingsService>();
        s.AddReaderOrnamentServices();
        s.AddSingleton<GarreLor.App.Shared.Services.AgeSignals.IStoreAgeSignalProvider, GarreLor.App.Shared.Services.AgeSignals.NullStoreAgeSignalProvider>();
        s.AddSingleton<GarreLor.App.Shared.Services.AgeSignals.IStoreAgeSignal, GarreLor.App.Shared.Services.AgeSignals.StoreAgeSignal>();
        s.AddSingleton<GarreLor.App.Shared.Services.AgeSignals.ISocialFeatureGate, GarreLor.App.Shared.Services.AgeSignals.SocialFeatureGate>();
        s.AddSingleton<IConversionTracker, NoOpConversionTracker>();
        s.AddSingleton<GarreLor.App.Shared.Services.Ga4.IGa4EventTracker, GarreLor.App.Shared.Services.Ga4.NoOpGa4EventTracker>();
        s.AddSingleton<IPushPromptCoordinator, NullPushPromptCoordinator>();
        s.AddScoped<IDraftPublishState, DraftPublishState>();
    }

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    /// <summary>
    /// Navigating first lets Routes resolve the target page on its very first render.
    /// </summary>
    internal IRenderedComponent<GarreLor.App.Shared.Routes> RenderAt(string path)
    {
        _ctx.Services.GetRequiredService<NavigationManager>().NavigateTo(path);
        return _ctx.Render<GarreLor.App.Shared.Routes>();
    }

    /// <summary>
    /// Resolves whichever IAuthState was registered last. That is the dev-mock AuthStateService
    /// unless a test has added its own.
    /// </summary>
    internal Task SignInAsync() => _ctx.Services.GetRequiredService<IAuthState>().LoginAsync();

    internal sealed class LocalApi(Dictionary<string, string> answers, List<string> seen) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Only AbsolutePath is used for the lookup, while the recorded entry keeps the full
            // path and query.
            var path = request.RequestUri!.AbsolutePath;
            lock (seen) seen.Add(request.Method + " " + request.RequestUri.PathAndQuery);
            return Task.FromResult(answers.TryGetValue(path, out var json)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent("", Encoding.UTF8, "application/json") });
        }
    }

    /// <summary>
    /// Reports a Windows desktop with network available, AI content shown, and no store review.
    /// Opening an external URL does nothing. The events have empty accessors, so handlers attached
    /// to them are dropped and never run. Debug info and in-app review requests throw
    /// NotSupportedException.
    /// </summary>
    private sealed class Desktop : IFormFactor, IPlatformInfoService, IAppVersionService, IExternalUrlOpener, IAiContentFilterService, IStoreReviewService, IPlatformNetworkSignal
    {
        public string GetFormFactor() => "Desktop";
        public string GetPlatform() => "maui-windows";
        public string CurrentPlatform => "maui-windows";
        public string StoreUpdateKey => "windows";
        public Task<PlatformDebugInfo> GetDebugInfoAsync() => throw new NotSupportedException();
        public AppVersionInfo Get() => new("1.0.0", "1", "Test", "maui-windows", "10", "Linux", null, []);
        public Task OpenAsync(string url) => Task.CompletedTask;
        public bool HideAiContent => false;
        public event Action? OnChanged { add { } remove { } }
        public Task InitializeAsync(CancellationToken ct = default) => Task.CompletedTask;
        public Task SetAsync(bool hideAiContent, CancellationToken ct = default) => Task.CompletedTask;
        public Task PrimeAsync(CancellationToken ct = default) => Task.CompletedTask;
        public bool HasNetwork => true;
        public event Action? NetworkChanged { add { } remove { } }
        public bool IsEnabled => false;
        public bool CanOpenStoreReviewPage => false;
        public Task<StoreReviewOutcome> RequestReviewAsync(CancellationToken ct = default) => throw new NotSupportedException();
        public Task<bool> OpenStoreReviewPageAsync(CancellationToken ct = default) => Task.FromResult(false);
    }
}
