/*
 * Checks the Google AdMob provider with a fake device bridge and a fixed viewer birth date. The
 * configuration gives only an Android app id and one unit id keyed by the lowercase placement
 * name. FakeBridge.Calls shows, in order, the initialisation and banner load the provider made,
 * and Posture shows the minor-ads posture it applied. Whether that posture could be applied
 * decides whether a protected viewer is served.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Google.Mobile;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AdsGoogleMobile;

public class GoogleAdMobServiceTests
{
    /// <summary>The device bridge the MAUI head hands in, reduced to what the provider asks of it.</summary>
    private sealed class FakeBridge : IAdMobBridge
    {
        /// <summary>
        /// When set, applying the posture throws, standing in for an SDK that rejects it.
        /// </summary>
        public bool ThrowOnPosture;
        public readonly List<string> Calls = [];
        public MinorAdsPosture? Posture;
        public bool IsAvailable => true;
        /// <summary>
        /// Empty accessors drop every subscription, so the bridge never raises an impression.
        /// </summary>
        public event EventHandler<MobileImpressionEventArgs>? ImpressionReported { add { } remove { } }

        public Task<bool> InitializeAsync(string androidAppId, string iosAppId, CancellationToken ct = default)
        {
            Calls.Add("init:" + androidAppId);
            return Task.FromResult(true);
        }

        public void ApplyMinorAdsPosture(MinorAdsPosture posture)
        {
            if (ThrowOnPosture) throw new InvalidOperationException("sdk");
            Posture = posture;
        }

        public Task<BannerAd?> LoadBannerAsync(string unitId, AdSize size, CancellationToken ct)
        {
            Calls.Add("banner:" + unitId);
            // Any unit id fills with the same image banner, so a null result can only come from
            // the provider itself.
            return Task.FromResult<BannerAd?>(new BannerAd(AdPlacement.StoryDetail, size, AdRenderKind.Image, "https://127.0.0.1/a.png"));
        }

        public Task<InterstitialAd?> LoadInterstitialAsync(string unitId, CancellationToken ct) => Task.FromResult<InterstitialAd?>(null);
        public void ClearBanner() { }
    }

    private sealed class FixedAge(DateOnly? birthDate) : IAdViewerAgeSource
    {
        public DateOnly? ViewerBirthDate => birthDate;
    }

    private static ServiceProvider Build(FakeBridge bridge, DateOnly? birthDate = null)
    {
        // Only StoryDetail has a unit; HomeTop is left without one to test no-fill.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Ads:Google:Mobile:AndroidAppId"] = "ca-app-pub-1~1",
            ["Ads:Google:Mobile:AndroidUnitIds:storydetail"] = "ca-app-pub-1/42",
        }).Build();
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton<IAdMobBridge>(bridge);
        services.AddSingleton<IAdViewerAgeSource>(new FixedAge(birthDate));
        return services.AddGoogleAdMobAdProvider(config).BuildServiceProvider();
    }

    [Fact]
    public async Task Serves_a_banner_from_the_configured_unit_through_the_host_bridge()
    {
        var bridge = new FakeBridge();
        using var sp = Build(bridge);
        using var scope = sp.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();

        var ad = await service.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner);

        Assert.Same(scope.ServiceProvider.GetRequiredService<GoogleAdMobAdService>(), service);
        Assert.Equal("https://127.0.0.1/a.png", ad!.ImageUrl);
        // Initialisation with the Android app id precedes the banner load, and each happens once.
        Assert.Equal(["init:ca-app-pub-1~1", "banner:ca-app-pub-1/42"], bridge.Calls);
        // With no birth date, the posture's age band is Unknown.
        Assert.Equal(AdViewerAgeBand.Unknown, bridge.Posture!.Value.Band);
        Assert.Null(await service.GetBannerAsync(AdPlacement.HomeTop, AdSize.MobileBanner)); // no unit: no-fill
    }

    /// <summary>
    /// An 8-year-old's banner is refused when the posture throws, while a 30-year-old's is still
    /// served.
    /// </summary>
    [Theory]
    [InlineData(8, false)]   // a child's posture carries tfcd: refused when it cannot be stamped
    [InlineData(30, true)]   // an adult's carries only a ceiling: served anyway
    public async Task A_posture_that_fails_to_apply_refuses_only_a_protected_viewer(int age, bool served)
    {
        var bridge = new FakeBridge { ThrowOnPosture = true };
        // The birth date is today minus the given years, so the viewer is exactly that age.
        using var sp = Build(bridge, DateOnly.FromDateTime(DateTime.UtcNow).AddYears(-age));
        using var scope = sp.CreateScope();

        var ad = await scope.ServiceProvider.GetRequiredService<IDisplayAdService>()
            .GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner);

        Assert.Equal(served, ad is not null);
    }
}
