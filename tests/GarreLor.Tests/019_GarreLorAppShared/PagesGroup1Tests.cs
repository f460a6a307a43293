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
/// Reader, account and public screens rendered through 019's own services and the GarreLor API
/// client against a local handler that answers JSON by path (404 for anything else).
/// </summary>
public sealed class PagesGroup1Tests : IAsyncLifetime
{
    private readonly BunitContext _ctx = new();
    private readonly Dictionary<string, string> _answers = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<string> _seen = new();

    public PagesGroup1Tests()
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
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _ctx.DisposeAsync();

    private const string Chapters = """
        [{"id":11,"storyId":7,"title":"Embers","content":"The lantern flickered in the rain.\n\nMara walked on.","orderIndex":1,"wordCount":460},
         {"id":12,"storyId":7,"title":"Ash","content":"Morning came grey.","orderIndex":2,"wordCount":300}]
        """;

    private const string Story = """
        {"id":7,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"A walk in the rain.",
         "category":"Fantasy","categoryId":2,"rating":4.5,"reviewCount":2,"chapterCount":2,"publishedDate":"2026-01-02T00:00:00Z","isComplete":true,
         "language":"en","authorSlug":"mara-quill","chapters":
        """ + Chapters + "}";

    private IRenderedComponent<GarreLor.App.Shared.Routes> RenderAt(string path)
    {
        _ctx.Services.GetRequiredService<NavigationManager>().NavigateTo(path);
        return _ctx.Render<GarreLor.App.Shared.Routes>();
    }

    [Fact]
    public void Story_detail_shows_the_story_its_chapter_one_prose_and_reader_links()
    {
        _answers["/api/stories/by-slug/the-lantern"] = Story;

        var cut = RenderAt("/stories/the-lantern");

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("The Lantern", cut.Markup);
            var prose = cut.Find("[data-testid=story-detail-chapter-one-prose]");
            Assert.Contains("The lantern flickered in the rain.", prose.TextContent);
            Assert.Contains("Mara walked on.", prose.TextContent);
            // Chapter one takes reader page 1, so chapter two, and the excerpt's "continue" link,
            // point at page 2; the share links carry the story's own URL.
            Assert.Equal(
                new[] { "/stories/the-lantern/read/1", "/stories/the-lantern/read/2" },
                cut.FindAll("[data-testid=story-chapter-link]").Select(a => a.GetAttribute("href")));
            Assert.Equal("/stories/the-lantern/read/2", cut.Find("[data-testid=story-detail-chapter-one-continue]").GetAttribute("href"));
            Assert.Contains("the-lantern", cut.Find("[data-testid=share-x]").GetAttribute("href"));
        });
    }

    [Fact]
    public void Reader_renders_the_chapter_in_the_reader_layout()
    {
        _answers["/api/stories/by-slug/the-lantern"] = Story;

        var cut = RenderAt("/stories/the-lantern/read/1");

        cut.WaitForAssertion(() =>
        {
            Assert.Equal("The Lantern", cut.Find("[data-testid=reader-layout-title]").TextContent);
            Assert.Equal("/stories/the-lantern", cut.Find("[data-testid=reader-layout-back]").GetAttribute("href"));
            Assert.Contains("The lantern flickered in the rain.", cut.Markup);
        });
        cut.Find("[data-testid=reader-layout-chapters-btn]").Click();
        cut.WaitForAssertion(() => Assert.Contains("Ash", cut.Find("[data-testid=reader-instalments-panel]").TextContent));
    }

    [Fact]
    public void Categories_lists_the_stories_of_the_category_feed()
    {
        _answers["/api/categories"] = """[{"id":2,"name":"Fantasy","slug":"fantasy","description":null,"storyCount":1}]""";
        _answers["/api/stories/by-category/all"] = """
            {"items":[{"id":7,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"d",
              "category":"Fantasy","rating":4.5,"reviewCount":2,"chapterCount":2,"publishedDate":"2026-01-02T00:00:00Z","isComplete":true,"language":"en"}],
             "page":1,"pageSize":24,"totalCount":1}
            """;

        var cut = RenderAt("/category");

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("The Lantern", cut.Markup);
            Assert.Contains("Fantasy", cut.Markup);
        });
    }

    [Fact]
    public void Authors_lists_names_last_name_first_and_pages_on()
    {
        _answers["/api/authors/page"] = """
            {"items":[{"id":3,"name":"Mara Quill","slug":"mara-quill","bio":"Rain.","storyCount":1,"followerCount":0,"languages":["en"],"firstName":"Mara","lastName":"Quill"}],
             "page":1,"pageSize":24,"totalCount":30}
            """;

        var cut = RenderAt("/authors");

        cut.WaitForAssertion(() => Assert.Equal("Quill, Mara", cut.Find("[data-testid=author-name]").TextContent.Trim()));
        Assert.Contains(_seen, p => p.Contains("/api/authors/page?page=1&pageSize=24&sort=lastname"));
        Assert.Contains("href=\"/authors?page=2\"", cut.Markup);
    }

    [Fact]
    public void Author_detail_shows_the_author_and_bio()
    {
        _answers["/api/authors/by-slug/mara-quill"] = """
            {"id":3,"name":"Mara Quill","slug":"mara-quill","bio":"Writes about rain.","storyCount":1,"followerCount":5,"languages":["en"]}
            """;

        var cut = RenderAt("/authors/mara-quill");

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Mara Quill", cut.Markup);
            Assert.Contains("Writes about rain.", cut.Markup);
        });
    }

    [Fact]
    public void Help_and_contests_show_what_the_api_holds()
    {
        _answers["/api/help/categories"] = """[{"id":1,"name":"Getting started","slug":"getting-started","articleCount":3}]""";
        _answers["/api/contests"] = """[{"id":4,"title":"Winter Tales","slug":"winter-tales","year":2026}]""";

        var help = RenderAt("/help");
        help.WaitForAssertion(() => Assert.Contains("Getting started", help.Markup));

        var contests = RenderAt("/contests");
        contests.WaitForAssertion(() => Assert.Contains("Winter Tales", contests.Markup));
    }

    private sealed class LocalApi(Dictionary<string, string> answers, List<string> seen) : HttpMessageHandler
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
