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
/// Writer, voice and speaker screens (group 2) rendered through the router with 019's own services,
/// the app's dev-mock sign-in and the GarreLor API client against a local JSON handler.
/// </summary>
public sealed class PagesGroup2Tests : IAsyncLifetime
{
    internal readonly BunitContext _ctx = new();
    internal readonly Dictionary<string, string> _answers = new(StringComparer.OrdinalIgnoreCase);
    internal readonly List<string> _seen = new();

    public PagesGroup2Tests()
    {
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        _ctx.AddBunitPersistentComponentState();
        var s = _ctx.Services;
        s.AddLogging();
        s.AddLocalization();
        var config = new ConfigurationBuilder().Build();
        s.AddSingleton<IConfiguration>(config);
        s.AddSingleton(TimeProvider.System);
        s.AddHttpClient<IGarreLorApiClient, GarreLorApiClient>(c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new LocalApi(_answers, _seen));
        s.AddHttpClient(AdsRuntimeConfigState.HttpClientName, c => c.BaseAddress = new Uri("http://127.0.0.1:5999/"))
            .ConfigurePrimaryHttpMessageHandler(() => new LocalApi(_answers, _seen));
        s.AddGarreLorMobileAds(config);

        var desktop = new Desktop();
        s.AddSingleton<IFormFactor>(desktop);
        s.AddSingleton<IPlatformInfoService>(desktop);
        s.AddSingleton<IAppVersionService>(desktop);
        s.AddSingleton<IExternalUrlOpener>(desktop);
        s.AddSingleton<IAiContentFilterService>(desktop);
        s.AddSingleton<IStoreReviewService>(desktop);
        s.AddSingleton<IPlatformNetworkSignal>(desktop);

        s.AddSingleton<IAuthState, AuthStateService>();
        s.AddSingleton<IReviewPromptState, InMemoryReviewPromptState>();
        s.AddSingleton<IReviewPromptCoordinator, ReviewPromptCoordinator>();
        s.AddSingleton<IGateModeProvider, NoOpGateModeProvider>();
        s.AddSingleton<ISessionExpiryState, NoOpSessionExpiryState>();
        s.AddSingleton<IRuntimeFlagsSnapshotProvider, NullRuntimeFlagsSnapshotProvider>();
        s.AddSingleton<IFeatureFlags>(new StaticFeatureFlags(creditsEnabled: true, voiceSharingEnabled: true));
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

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _ctx.DisposeAsync();

    internal IRenderedComponent<GarreLor.App.Shared.Routes> RenderAt(string path)
    {
        _ctx.Services.GetRequiredService<NavigationManager>().NavigateTo(path);
        return _ctx.Render<GarreLor.App.Shared.Routes>();
    }

    internal Task SignInAsync() => _ctx.Services.GetRequiredService<IAuthState>().LoginAsync();

    [Fact]
    public async Task Voices_marketplace_lists_the_shared_voices_for_a_writer()
    {
        _answers["/api/shared-voices/marketplace"] = """
            [{"listingId":4,"displayName":"Warm Alto","language":"en","hasDemo":true,"creditsPerUse":3},
             {"listingId":5,"displayName":"Deep Bass","language":"de","hasDemo":false,"creditsPerUse":5}]
            """;
        await SignInAsync();

        var cut = RenderAt("/voices/marketplace");

        cut.WaitForAssertion(() =>
        {
            Assert.Equal(new[] { "Warm Alto", "Deep Bass" }, cut.FindAll(".vm-page__card-name").Select(h => h.TextContent));
            Assert.Single(cut.FindAll("[data-testid=marketplace-demo-4]"));
        });
    }

    [Fact]
    public async Task Speaker_screens_show_the_gate_to_a_user_without_the_speaker_role()
    {
        await SignInAsync();

        var cut = RenderAt("/speaker");

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("[data-testid=speaker-gate-denied]")));
        Assert.DoesNotContain(_seen, p => p.Contains("/api/speaker", StringComparison.OrdinalIgnoreCase));
    }

    [Theory]
    [InlineData("/stories/the-lantern/diff", "from=3&to=7")]
    [InlineData("/stories/the-lantern/diff?from=1&to=9", "from=1&to=7")]
    public void Diff_compares_the_newest_pair_unless_the_query_names_existing_versions(string path, string expected)
    {
        _answers["/api/stories/by-slug/the-lantern/versions"] = """
            [{"id":1,"slug":"the-lantern","title":"The Lantern","version":1,"isLatestVersion":false},
             {"id":2,"slug":"the-lantern","title":"The Lantern","version":3,"isLatestVersion":false},
             {"id":3,"slug":"the-lantern","title":"The Lantern","version":7,"isLatestVersion":true}]
            """;

        var cut = RenderAt(path);

        cut.WaitForAssertion(() => Assert.Contains(_seen, p => p.EndsWith("/api/stories/by-slug/the-lantern/diff?" + expected)));
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("A walk in the rain.", true)]
    public async Task Publish_details_step_gates_on_required_fields_before_saving_and_moving_to_the_cover(string description, bool passes)
    {
        _answers["/api/categories"] = """[{"id":2,"name":"Fantasy","slug":"fantasy","description":null,"storyCount":1}]""";
        _answers["/api/stories/drafts/5"] = """
            {"id":5,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":__DESC__,
             "category":"Fantasy","categoryId":2,"rating":0,"reviewCount":0,"chapterCount":1,"publishedDate":"2026-01-02T00:00:00Z","isComplete":false,
             "language":"en","isAiGenerated":false,"minAge":12,"version":1,
             "chapters":[{"id":11,"storyId":5,"title":"Embers","content":"Rain.","orderIndex":1,"wordCount":1}]}
            """.Replace("__DESC__", System.Text.Json.JsonSerializer.Serialize(description));
        await SignInAsync();

        var cut = RenderAt("/write/5/publish");
        cut.WaitForElement("[data-testid=publish-continue-cover]").Click();

        var nav = _ctx.Services.GetRequiredService<NavigationManager>();
        if (passes)
        {
            cut.WaitForAssertion(() => Assert.EndsWith("/write/5/publish/cover", nav.Uri));
            Assert.Contains("PUT /api/stories/drafts/5", _seen);
        }
        else
        {
            cut.WaitForAssertion(() => Assert.Contains("Publish_Error_DescriptionRequired", cut.Markup));
            Assert.EndsWith("/write/5/publish", nav.Uri);
            Assert.DoesNotContain("PUT /api/stories/drafts/5", _seen);
        }
    }

    [Fact]
    public async Task Write_save_now_puts_the_open_chapter_to_its_draft()
    {
        _answers["/api/categories"] = """[{"id":2,"name":"Fantasy","slug":"fantasy","description":null,"storyCount":1}]""";
        _answers["/api/stories/drafts/5"] = """
            {"id":5,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"d",
             "category":"Fantasy","categoryId":2,"rating":0,"reviewCount":0,"chapterCount":1,"publishedDate":"2026-01-02T00:00:00Z","isComplete":false,
             "language":"en","isAiGenerated":false,"minAge":12,"version":1,
             "chapters":[{"id":11,"storyId":5,"title":"Embers","content":"Rain fell.","orderIndex":1,"wordCount":2}]}
            """;
        _answers["/api/stories/drafts/5/chapters/11"] = "{}";
        await SignInAsync();

        var cut = RenderAt("/write/5");
        cut.WaitForElement("[data-testid=write-save-now]").Click();

        cut.WaitForAssertion(() => Assert.Contains("PUT /api/stories/drafts/5/chapters/11", _seen));
    }

    [Fact]
    public async Task Moderation_tickets_list_loads_and_shows_its_rows()
    {
        _answers["/api/moderation/tickets"] = """
            {"items":[{"id":9,"reference":"T-0009","authorId":null,"authorDisplayName":null,"guestEmail":"a@b.example","guestName":"Ann",
              "topic":"billing","subject":"Charged twice","status":"Open","priority":"High","lastActivityAt":"2026-12-01T00:00:00Z"}],
             "total":1,"skip":0,"take":50}
            """;
        await SignInAsync();

        var cut = RenderAt("/moderation/tickets");

        cut.WaitForAssertion(() => Assert.Contains("T-0009", cut.Markup));
    }

    internal sealed class LocalApi(Dictionary<string, string> answers, List<string> seen) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var path = request.RequestUri!.AbsolutePath;
            lock (seen) seen.Add(request.Method + " " + request.RequestUri.PathAndQuery);
            return Task.FromResult(answers.TryGetValue(path, out var json)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent("", Encoding.UTF8, "application/json") });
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
