/*
 * Tests the Meta Audience Network mobile provider, which loads ads only through a host-registered
 * IMetaAudienceNetworkBridge. Before loading, the service initialises the bridge with the
 * configured app id and test mode; two requests lead to a single init. It finds placement ids by
 * case-insensitive key. A missing bridge, an unavailable SDK, a blank or absent id, a failed init
 * or a thrown load all give a null no-fill. While its scope lives, the service also forwards
 * resolvable impressions from the bridge's ImpressionReported event to an
 * IRevenueShareImpressionReporter.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Meta.Mobile;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AdsMetaMobile;

public class MetaAudienceNetworkAdServiceTests
{
    /// <summary>The device bridge the host hands in, in place of Meta's native SDK.</summary>
    private sealed class TestBridge : IMetaAudienceNetworkBridge
    {
        /// <summary>
        /// Switches that tests flip to simulate an unavailable SDK, a failed init or a throwing
        /// load.
        /// </summary>
        public bool Available = true;
        public bool InitResult = true;
        public bool ThrowOnLoad;
        /// <summary>
        /// Records every init and load in order, so tests can see exactly what reached the device
        /// layer.
        /// </summary>
        public readonly List<string> Calls = [];
        public bool IsAvailable => Available;
        public event EventHandler<MobileImpressionEventArgs>? ImpressionReported;

        /// <summary>
        /// Fires ImpressionReported the way the native SDK callback would.
        /// </summary>
        public void Raise(MobileImpressionEventArgs args) => ImpressionReported?.Invoke(this, args);

        public Task<bool> InitializeAsync(string appId, bool testMode, CancellationToken ct = default)
        {
            Calls.Add($"init:{appId}:{testMode}");
            return Task.FromResult(InitResult);
        }

        public Task<BannerAd?> LoadBannerAsync(string unitId, AdSize size, CancellationToken ct)
        {
            Calls.Add("banner:" + unitId);
            if (ThrowOnLoad) throw new InvalidOperationException("sdk");
            // The returned banner always names StoryDetail whatever was asked for; the tests read
            // only its Html.
            return Task.FromResult<BannerAd?>(new BannerAd(AdPlacement.StoryDetail, size, AdRenderKind.Html, Html: "<div>meta</div>"));
        }

        public Task<InterstitialAd?> LoadInterstitialAsync(string unitId, CancellationToken ct)
        {
            Calls.Add("interstitial:" + unitId);
            return Task.FromResult<InterstitialAd?>(InterstitialAd.NativeFullScreenHandOff(AdPlacement.ReaderInterstitial));
        }

        public void ClearBanner() { }
    }


    private static ServiceProvider Build(TestBridge? bridge, RecordingImpressionReporter? reporter = null)
    {
        // StoryDetail's key is lower case to exercise case-insensitive lookup. HomeTop maps to an
        // empty string, and AudioInterstitial has no key.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Ads:Meta:Mobile:AppId"] = "meta-app-1",
            ["Ads:Meta:Mobile:TestMode"] = "false",
            ["Ads:Meta:Mobile:PlacementIds:storydetail"] = "111_222",
            ["Ads:Meta:Mobile:PlacementIds:ReaderInterstitial"] = "111_333",
            ["Ads:Meta:Mobile:PlacementIds:HomeTop"] = "",
        }).Build();
        var services = new ServiceCollection().AddLogging();
        // The bridge and reporter are optional singletons added before the provider, so tests can
        // cover their absence.
        if (bridge is not null) services.AddSingleton<IMetaAudienceNetworkBridge>(bridge);
        if (reporter is not null) services.AddSingleton<IRevenueShareImpressionReporter>(reporter);
        return services.AddMetaAudienceNetworkAdProvider(config).BuildServiceProvider();
    }

    [Fact]
    public async Task Serves_ads_from_the_configured_placement_ids_through_the_host_bridge()
    {
        var bridge = new TestBridge();
        using var sp = Build(bridge);
        using var scope = sp.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();

        var banner = await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner);
        var interstitial = await service.GetInterstitialAsync(AdPlacement.ReaderInterstitial);

        Assert.Equal("<div>meta</div>", banner!.Html);
        Assert.True(interstitial!.IsNativeFullScreenHandOff);
        // One init for both requests, with the bound app id and test mode; keys match case-insensitively.
        Assert.Equal(["init:meta-app-1:False", "banner:111_222", "interstitial:111_333"], bridge.Calls);
    }

    [Fact]
    public async Task Forwards_sdk_impressions_to_the_reporter_until_the_scope_disposes_the_service()
    {
        var bridge = new TestBridge();
        var reporter = new RecordingImpressionReporter();
        using var sp = Build(bridge, reporter);
        // The scope is not in a using block, so the test can dispose of it midway and show that
        // forwarding stops.
        var scope = sp.CreateScope();
        // Resolving the service is enough to start forwarding; the result itself is not needed.
        scope.ServiceProvider.GetRequiredService<IDisplayAdService>();
        var impressionId = Guid.NewGuid();

        bridge.Raise(new MobileImpressionEventArgs { Placement = AdPlacement.StoryDetail, StoryId = 7, RawNetworkPayload = "{}", ImpressionId = impressionId });
        bridge.Raise(new MobileImpressionEventArgs { Placement = (AdPlacement)999, StoryId = 7 }); // unresolvable: dropped
        scope.Dispose();
        // Raised after the scope was disposed, so it must not reach the reporter.
        bridge.Raise(new MobileImpressionEventArgs { Placement = AdPlacement.StoryDetail, StoryId = 8 });

        var payload = Assert.Single(reporter.Payloads);
        // Story id 7 sets HasStoryContext, and the SDK's raw payload and impression id pass
        // through unchanged.
        Assert.Equal(new ImpressionPayload(7, MetaAudienceNetworkAdService.NetworkName, AdPlacement.StoryDetail, "{}",
            ExternalImpressionId: impressionId, HasStoryContext: true), payload);
    }

    [Theory]
    [InlineData(false, true)]  // no bridge registered at all
    [InlineData(true, false)]  // bridge present but the SDK is unavailable on this device
    public async Task Without_an_available_bridge_every_request_no_fills_without_init(bool withBridge, bool available)
    {
        // When no bridge is registered, this unused bridge still provides an empty Calls list to
        // assert against.
        var bridge = new TestBridge { Available = available };
        using var sp = Build(withBridge ? bridge : null);
        using var scope = sp.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();

        Assert.Null(await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner));
        Assert.Null(await service.GetInterstitialAsync(AdPlacement.ReaderInterstitial));
        // No init call reached the bridge, so availability is checked before initialising.
        Assert.Empty(bridge.Calls);
    }

    [Fact]
    public async Task Missing_or_empty_placement_ids_and_load_failures_no_fill()
    {
        var bridge = new TestBridge();
        using var sp = Build(bridge);
        using var scope = sp.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();

        Assert.Null(await service.GetBannerAsync(AdPlacement.HomeTop, AdSize.MobileBanner));       // empty id
        Assert.Null(await service.GetInterstitialAsync(AdPlacement.AudioInterstitial));           // no key
        bridge.ThrowOnLoad = true;
        Assert.Null(await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner));   // SDK throws

        // One init and one banner load reached the bridge. The empty and missing ids stopped
        // before any load, and the throwing load still registered its call before failing.
        Assert.Equal(["init:meta-app-1:False", "banner:111_222"], bridge.Calls);
    }

    [Fact]
    public async Task A_failing_init_no_fills_and_gives_up_after_three_attempts()
    {
        // Init reports failure every time. Four requests are made, but only three init attempts
        // reach the bridge and no load is ever tried.
        var bridge = new TestBridge { InitResult = false };
        using var sp = Build(bridge);
        using var scope = sp.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();

        for (var i = 0; i < 4; i++)
        {
            Assert.Null(await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner));
        }

        Assert.Equal(3, bridge.Calls.Count);
        Assert.All(bridge.Calls, c => Assert.StartsWith("init:", c));
    }
}
