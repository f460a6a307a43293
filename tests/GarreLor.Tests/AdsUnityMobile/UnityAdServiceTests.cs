/*
 * Tests UnityAdService through AddUnityAdsAdProvider, with a hand-written IUnityAdsBridge standing
 * in for the device SDK. Build binds the Ads:Unity:Mobile section and optionally registers the
 * bridge and a recording reporter. Each test then resolves IDisplayAdService from a scope. The
 * tests cover one initialisation shared across requests, lookup of placement ids by placement
 * name, and no-fill when the bridge is missing or unavailable, init fails, an id is empty or
 * missing, or a load throws. They also cover forwarding SDK impression events to the revenue-share
 * reporter until the scope is disposed.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Unity.Mobile;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AdsUnityMobile;

public class UnityAdServiceTests
{
    /// <summary>The device bridge the host hands in, in place of Unity's native SDK.</summary>
    private sealed class TestBridge : IUnityAdsBridge
    {
        /// <summary>
        /// Public mutable fields let a test set availability, the init result and load failure
        /// before or during a run.
        /// </summary>
        public bool Available = true;
        public bool InitResult = true;
        public bool ThrowOnLoad;
        /// <summary>
        /// Every bridge call is appended in order, and the tests compare the whole list, which
        /// checks call order and count as well as content.
        /// </summary>
        public readonly List<string> Calls = [];
        public bool IsAvailable => Available;
        public event EventHandler<MobileImpressionEventArgs>? ImpressionReported;

        /// <summary>
        /// Fires the event as the native SDK would; with no subscribers the null-conditional call
        /// does nothing.
        /// </summary>
        public void Raise(MobileImpressionEventArgs args) => ImpressionReported?.Invoke(this, args);

        public Task<bool> InitializeAsync(string gameId, bool testMode, CancellationToken ct = default)
        {
            Calls.Add($"init:{gameId}:{testMode}");
            return Task.FromResult(InitResult);
        }

        public Task<BannerAd?> LoadBannerAsync(string unitId, AdSize size, CancellationToken ct)
        {
            Calls.Add("banner:" + unitId);
            if (ThrowOnLoad) throw new InvalidOperationException("sdk");
            // Answers with Html content, so a served banner can be traced back to this bridge.
            return Task.FromResult<BannerAd?>(new BannerAd(AdPlacement.StoryDetail, size, AdRenderKind.Html, Html: "<div>unity</div>"));
        }

        public Task<InterstitialAd?> LoadInterstitialAsync(string unitId, CancellationToken ct)
        {
            Calls.Add("interstitial:" + unitId);
            return Task.FromResult<InterstitialAd?>(InterstitialAd.NativeFullScreenHandOff(AdPlacement.ReaderInterstitial));
        }

        public Task<bool> ShowRewardedAsync(string placementId, CancellationToken ct = default) => Task.FromResult(false);

        public void ClearBanner() { }
    }


    /// <summary>
    /// gameId can be overridden so a blank id can be tested. storydetail is lower-case to prove
    /// case-insensitive keys, HomeTop maps to an empty id, and AudioInterstitial has no key at all.
    /// </summary>
    private static ServiceProvider Build(TestBridge? bridge, RecordingImpressionReporter? reporter = null, string gameId = "android-game-1")
    {
        // Not iOS here, so the service picks the Android Game ID.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Ads:Unity:Mobile:AndroidGameId"] = gameId,
            ["Ads:Unity:Mobile:IosGameId"] = "ios-game-1",
            ["Ads:Unity:Mobile:TestMode"] = "false",
            ["Ads:Unity:Mobile:PlacementIds:storydetail"] = "Banner_Android",
            ["Ads:Unity:Mobile:PlacementIds:ReaderInterstitial"] = "Interstitial_Android",
            ["Ads:Unity:Mobile:PlacementIds:HomeTop"] = "",
        }).Build();
        var services = new ServiceCollection().AddLogging();
        // A null bridge leaves IUnityAdsBridge unregistered, which is one of the no-fill cases.
        if (bridge is not null) services.AddSingleton<IUnityAdsBridge>(bridge);
        if (reporter is not null) services.AddSingleton<IRevenueShareImpressionReporter>(reporter);
        return services.AddUnityAdsAdProvider(config).BuildServiceProvider();
    }

    private static IDisplayAdService Service(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<IDisplayAdService>();

    [Fact]
    public async Task Serves_ads_from_the_configured_placement_ids_through_the_host_bridge()
    {
        var bridge = new TestBridge();
        using var sp = Build(bridge);
        using var scope = sp.CreateScope();
        var service = Service(scope);

        var banner = await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner);
        var interstitial = await service.GetInterstitialAsync(AdPlacement.ReaderInterstitial);

        Assert.Equal("<div>unity</div>", banner!.Html);
        Assert.True(interstitial!.IsNativeFullScreenHandOff);
        // One init for both requests, with the Android Game ID and bound test mode; keys match case-insensitively.
        Assert.Equal(["init:android-game-1:False", "banner:Banner_Android", "interstitial:Interstitial_Android"], bridge.Calls);
    }

    [Theory]
    [InlineData("EUR", 1500L, null, null)]    // EUR goes to the EUR column
    [InlineData("eur", 1500L, null, null)]    // case-insensitive
    [InlineData("USD", null, "USD", 1500L)]   // other currency kept with its code, unconverted
    [InlineData(null, null, null, null)]      // no currency code: no revenue fields, still reported
    public async Task Forwards_sdk_impressions_with_revenue_in_the_right_column_until_the_scope_disposes_the_service(
        string? currency, long? eurMicros, string? otherCode, long? otherMicros)
    {
        // The revenue of 1500 micros lands in the EUR column for EUR in any case, and keeps its
        // code and amount for other currencies.
        var bridge = new TestBridge();
        var reporter = new RecordingImpressionReporter();
        using var sp = Build(bridge, reporter);
        // Not a using declaration, because the scope must be disposed between the two events.
        var scope = sp.CreateScope();
        // The result is discarded; resolving only creates the service, which then receives the
        // bridge's ImpressionReported events.
        Service(scope);
        var impressionId = Guid.NewGuid();

        bridge.Raise(new MobileImpressionEventArgs
        {
            Placement = AdPlacement.StoryDetail, StoryId = 7, RawNetworkPayload = "{}", ImpressionId = impressionId,
            EstimatedRevenueMicros = 1500, CurrencyCode = currency,
        });
        scope.Dispose();
        // Raised after disposal; Assert.Single below proves that this event was not forwarded.
        bridge.Raise(new MobileImpressionEventArgs { Placement = AdPlacement.StoryDetail, StoryId = 8 });

        var payload = Assert.Single(reporter.Payloads);
        Assert.Equal(new ImpressionPayload(7, UnityAdService.NetworkName, AdPlacement.StoryDetail, "{}",
            eurMicros, otherCode, otherMicros, impressionId, HasStoryContext: true), payload);
    }

    [Theory]
    [InlineData(false, true)]  // no bridge registered at all
    [InlineData(true, false)]  // bridge present but the SDK is unavailable on this device
    public async Task Without_an_available_bridge_every_request_no_fills_without_init(bool withBridge, bool available)
    {
        // When withBridge is false this bridge is never registered, so its empty Calls holds
        // trivially. When it is registered but unavailable, the empty list proves that not even
        // init is called.
        var bridge = new TestBridge { Available = available };
        using var sp = Build(withBridge ? bridge : null);
        using var scope = sp.CreateScope();
        var service = Service(scope);

        Assert.Null(await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner));
        Assert.Null(await service.GetInterstitialAsync(AdPlacement.ReaderInterstitial));
        Assert.Empty(bridge.Calls);
    }

    [Theory]
    [InlineData("android-game-1", 3)] // SDK reports "not initialised": retried, gives up after three attempts
    [InlineData(" ", 0)]              // blank Game ID: permanent, the SDK is never asked
    public async Task A_failing_init_no_fills(string gameId, int expectedInits)
    {
        var bridge = new TestBridge { InitResult = false };
        using var sp = Build(bridge, gameId: gameId);
        using var scope = sp.CreateScope();
        var service = Service(scope);

        // Four banner requests meet a failing init. With a real game id the init count stops at
        // three although a fourth request arrives. With a blank id no init is attempted at all.
        for (var i = 0; i < 4; i++)
        {
            Assert.Null(await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner));
        }

        Assert.Equal(expectedInits, bridge.Calls.Count);
        // Only init calls appear, so no load is attempted while initialisation has not succeeded.
        Assert.All(bridge.Calls, c => Assert.StartsWith("init:", c));
    }

    [Fact]
    public async Task Missing_or_empty_placement_ids_and_load_failures_no_fill()
    {
        var bridge = new TestBridge();
        using var sp = Build(bridge);
        using var scope = sp.CreateScope();
        var service = Service(scope);

        Assert.Null(await service.GetBannerAsync(AdPlacement.HomeTop, AdSize.MobileBanner));       // empty id
        Assert.Null(await service.GetInterstitialAsync(AdPlacement.AudioInterstitial));           // no key
        bridge.ThrowOnLoad = true;
        Assert.Null(await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner));   // SDK throws

        // One init in total. The single banner load is the throwing call, because Calls records
        // the load before the exception. HomeTop's empty id and the missing AudioInterstitial key
        // never reach the bridge.
        Assert.Equal(["init:android-game-1:False", "banner:Banner_Android"], bridge.Calls);
    }
}
