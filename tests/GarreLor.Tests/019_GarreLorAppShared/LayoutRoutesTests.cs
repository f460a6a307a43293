using System.Net;
using System.Text;
using Bunit;
using GarreLor.Ads.Abstractions;
using GarreLor.App.Shared;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Assistant;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// <see cref="Routes"/> with the app shell, through 019's own service implementations and the
/// GarreLor API client against a local handler; JS interop is bUnit's, in loose mode.
/// </summary>
public sealed class LayoutRoutesTests : IAsyncLifetime
{
    private readonly BunitContext _ctx = new();
    public readonly List<string> ApiPaths = new();

    public LayoutRoutesTests()
    {
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        _ctx.AddBunitPersistentComponentState();
        var s = _ctx.Services;
        s.AddLogging();
        s.AddLocalization();
        var config = new ConfigurationBuilder().Build();
        s.AddSingleton<IConfiguration>(config);
        s.AddSingleton(TimeProvider.System);

        // The API client as the app joins it, answering 404 for everything (the API stand-in with
        // an empty data folder).
        s.AddHttpClient<IGarreLorApiClient, GarreLorApiClient>(c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new LocalApi(ApiPaths));
        s.AddHttpClient(AdsRuntimeConfigState.HttpClientName, c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new LocalApi(ApiPaths));
        s.AddGarreLorMobileAds(config);

        // Platform seams the app head supplies.
        s.AddSingleton<IFormFactor>(new Desktop());
        s.AddSingleton<IPlatformInfoService>(new Desktop());
        s.AddSingleton<IAppVersionService>(new Desktop());
        s.AddSingleton<IExternalUrlOpener>(new Desktop());
        s.AddSingleton<IAiContentFilterService>(new Desktop());
        s.AddSingleton<IStoreReviewService>(new Desktop());
        s.AddSingleton<IPlatformNetworkSignal>(new Desktop());

        // 019's own implementations.
        s.AddSingleton<IAuthState, AuthStateService>();
        s.AddSingleton<IReviewPromptState, InMemoryReviewPromptState>();
        s.AddSingleton<IReviewPromptCoordinator, ReviewPromptCoordinator>();
        s.AddSingleton<IGateModeProvider, NoOpGateModeProvider>();
        s.AddSingleton<ISessionExpiryState, NoOpSessionExpiryState>();
        s.AddSingleton<IRuntimeFlagsSnapshotProvider, NullRuntimeFlagsSnapshotProvider>();
        s.AddSingleton<IFeatureFlags, StaticFeatureFlags>();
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
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _ctx.DisposeAsync();

    [Fact]
    public void Routes_renders_the_app_shell_and_routes_to_a_page()
    {
        _ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/");

        var cut = _ctx.Render<Routes>();

        cut.WaitForAssertion(() =>
        {
            Assert.NotNull(cut.Find(".app-layout .app-sidebar .side-nav"));
            Assert.NotNull(cut.Find(".app-main .top-header"));
            Assert.NotNull(cut.Find(".app-main .bottom-nav"));
            Assert.NotNull(cut.Find("main#main-content [data-testid=home-page]"));
        });
        Assert.Contains(ApiPaths, p => p.StartsWith("/api/"));
    }

    private sealed class LocalApi(List<string> seen) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            lock (seen) seen.Add(request.RequestUri!.PathAndQuery);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound)
            {
                Content = new StringContent("", Encoding.UTF8, "application/json"),
            });
        }
    }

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
