/*
 * Tests the sample mobile provider. Banners and interstitials come back as SVG images in data
 * URLs, sized from the requested AdSize with fallbacks, and SampleMobileImpressionTracker forwards
 * impressions to the registered reporter. Service builds the ad service straight from default
 * options without a container. The first test instead goes through AddSampleMobileAdProvider with
 * configuration and a recording reporter. Svg turns a served URL back into markup, so the
 * assertions can match raw SVG attributes.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Samples.Mobile;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace GarreLor.Tests.AdsSamplesMobile;

public class SampleMobileAdTests
{

    /// <summary>
    /// Default options carry the class defaults, including the /subscription click URL that the
    /// interstitial test expects.
    /// </summary>
    private static SampleMobileAdService Service() => new(Options.Create(new SampleMobileAdsOptions()));

    /// <summary>
    /// The URL must be non-null and start with exactly this prefix; the slice drops the prefix and
    /// the rest is percent-decoded back to SVG markup.
    /// </summary>
    private static string Svg(string? dataUrl) =>
        Uri.UnescapeDataString(dataUrl!["data:image/svg+xml;utf8,".Length..]);

    [Fact]
    public async Task AddSampleMobileAdProvider_serves_a_configured_banner_and_tracks_its_impression()
    {
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Ads:Samples:Mobile:ClickUrl"] = "/go/premium" })
            .Build();
        var reporter = new RecordingImpressionReporter();
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton<IRevenueShareImpressionReporter>(reporter);
        services.AddSampleMobileAdProvider(config);
        using var sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();

        var display = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();
        var banner = await display.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MobileBanner);
        await scope.ServiceProvider.GetRequiredService<SampleMobileImpressionTracker>().ReportAsync(42, AdPlacement.StoryDetail);

        Assert.IsType<SampleMobileAdService>(display);
        Assert.Equal("Samples.Mobile", display.ProviderName);
        // Reusing the banner's own ImageUrl lets record equality check every other field, while
        // the image content is checked separately below.
        Assert.Equal(new BannerAd(AdPlacement.StoryDetail, AdSize.MobileBanner, AdRenderKind.Image, banner!.ImageUrl,
            "/go/premium", "Sample Mobile StoryDetail (320x50)"), banner);
        // %3Csvg is the escaped form of <svg, so the markup is percent-encoded inside the data
        // URL.
        Assert.StartsWith("data:image/svg+xml;utf8,%3Csvg", banner.ImageUrl);
        var payload = Assert.Single(reporter.Payloads);
        Assert.Equal(new ImpressionPayload(42, "Sample", AdPlacement.StoryDetail,
            "{\"sample\":true,\"surface\":\"mobile\"}", HasStoryContext: true), payload);
    }

    /// <summary>
    /// Explicit sizes are served as given. Zero or negative sides on both axes fall back to
    /// 300x250. A zero width with height 90 is served as 0x90 but drawn in a 300-wide viewBox. Font
    /// size follows the drawing: 14 for 320x50 and 300x90, 16 for 160x600, and 25 for 300x250.
    /// </summary>
    [Theory]
    [InlineData(320, 50, 320, 50, "viewBox='0 0 320 50'", "font-size='14'")]
    [InlineData(160, 600, 160, 600, "viewBox='0 0 160 600'", "font-size='16'")]
    [InlineData(0, 0, 300, 250, "viewBox='0 0 300 250'", "font-size='25'")]
    [InlineData(-1, -1, 300, 250, "viewBox='0 0 300 250'", "font-size='25'")]
    [InlineData(0, 90, 0, 90, "viewBox='0 0 300 90'", "font-size='14'")]
    public async Task Banner_honours_explicit_sizes_and_draws_fluid_interstitial_and_zero_sides_with_fallbacks(
        int width, int height, int servedWidth, int servedHeight, string viewBox, string fontSize)
    {
        var banner = await Service().GetBannerAsync(AdPlacement.HomeTop, new AdSize(width, height));

        Assert.Equal(new AdSize(servedWidth, servedHeight), banner!.Size);
        Assert.Equal($"Sample Mobile HomeTop ({servedWidth}x{servedHeight})", banner.AltText);
        var svg = Svg(banner.ImageUrl);
        Assert.Contains(viewBox, svg);
        Assert.Contains(fontSize, svg);
    }

    [Fact]
    public async Task Interstitial_is_a_600x800_svg_with_a_five_second_skip_and_the_default_click_url()
    {
        var ad = await Service().GetInterstitialAsync(AdPlacement.ReaderInterstitial);

        Assert.Equal(AdRenderKind.Image, ad!.Kind);
        Assert.Equal("/subscription", ad.ClickUrl);
        Assert.Equal("Sample mobile full-page advertisement", ad.AltText);
        Assert.Equal(5, ad.SkipAfterSeconds);
        var svg = Svg(ad.ImageUrl);
        Assert.Contains("viewBox='0 0 600 800'", svg);
        // The rectangle is 4 units smaller than the 600x800 viewBox in each dimension.
        Assert.Contains("width='596' height='796'", svg);
        Assert.Contains("y='370'", svg);
        Assert.Contains("font-size='60' font-weight='700'>Sample Mobile Interstitial</text>", svg);
        Assert.Contains("y='460'", svg);
        Assert.Contains("font-size='56'>600x800</text>", svg);
    }

    [Fact]
    public async Task Tracker_drops_unknown_placements_swallows_reporter_failures_and_needs_no_reporter()
    {
        var reporter = new RecordingImpressionReporter();
        var logger = NullLogger<SampleMobileImpressionTracker>.Instance;

        // The three trackers are only checked for not throwing. The shared reporter stays empty
        // because its only call uses an unknown placement.
        await new SampleMobileImpressionTracker(logger, reporter).ReportAsync(1, (AdPlacement)999);
        await new SampleMobileImpressionTracker(logger, new RecordingImpressionReporter(fail: true)).ReportAsync(1, AdPlacement.StoryDetail);
        await new SampleMobileImpressionTracker(logger).ReportAsync(1, AdPlacement.StoryDetail);

        Assert.Empty(reporter.Payloads);
    }
}
