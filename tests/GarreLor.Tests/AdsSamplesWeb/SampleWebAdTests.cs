/*
 * Tests the sample web provider. It serves SVG data-URL banners labelled by placement and a fixed
 * 600x800 interstitial, and SampleWebImpressionTracker attributes impressions to stories. Unlike
 * the mobile sample, the alt text names a placement group, such as Home, Detail or Dashboard,
 * rather than the enum name. Fluid and interstitial sizes are also served and drawn as
 * MediumRectangle. The raw payload has no surface field. Service uses default options without a
 * container, while the first test wires the provider through configuration and a recording
 * reporter.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Samples.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace GarreLor.Tests.AdsSamplesWeb;

public class SampleWebAdTests
{

    /// <summary>
    /// Built outside the container, so the options keep their class defaults, including the
    /// /subscription click URL asserted for the interstitial.
    /// </summary>
    private static SampleWebAdService Service() => new(Options.Create(new SampleWebAdsOptions()));

    /// <summary>
    /// Removes the data-URL prefix and percent-decodes the rest; a null URL or one with a different
    /// prefix breaks the slice.
    /// </summary>
    private static string Svg(string? dataUrl) =>
        Uri.UnescapeDataString(dataUrl!["data:image/svg+xml;utf8,".Length..]);

    [Fact]
    public async Task AddSampleWebAdProvider_serves_a_configured_banner_and_tracks_its_impression()
    {
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Ads:Samples:Web:ClickUrl"] = "/go/premium" })
            .Build();
        var reporter = new RecordingImpressionReporter();
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton<IRevenueShareImpressionReporter>(reporter);
        services.AddSampleWebAdProvider(config);
        using var sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();

        var display = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();
        var banner = await display.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MediumRectangle);
        await scope.ServiceProvider.GetRequiredService<SampleWebImpressionTracker>().ReportAsync(42, AdPlacement.StoryDetail);

        // Reference equality confirms that IDisplayAdService resolves to the scoped concrete
        // service.
        Assert.Same(scope.ServiceProvider.GetRequiredService<SampleWebAdService>(), display);
        Assert.NotNull(banner);
        Assert.Equal(AdRenderKind.Image, banner.Kind);
        Assert.Equal("/go/premium", banner.ClickUrl);
        Assert.Equal("Sample Detail Banner (300x250)", banner.AltText);
        Assert.StartsWith("data:image/svg+xml;utf8,%3Csvg", banner.ImageUrl);
        var payload = Assert.Single(reporter.Payloads);
        Assert.Equal(new ImpressionPayload(42, "Sample", AdPlacement.StoryDetail, "{\"sample\":true}", HasStoryContext: true), payload);
    }

    /// <summary>
    /// HomeTop keeps 728x90 under the Home label. MyStoriesTop at 0x0 becomes the Dashboard banner
    /// at 300x250. HomeAfterForeign at -1x-1 gets the generic label. Its font size is 21 rather
    /// than the 25 of the Dashboard row, though both draw 300x250, so size alone does not set the
    /// font.
    /// </summary>
    [Theory]
    [InlineData(AdPlacement.HomeTop, 728, 90, "Sample Home Banner (728x90)", "font-size='14'")]
    [InlineData(AdPlacement.MyStoriesTop, 0, 0, "Sample Dashboard Banner (300x250)", "font-size='25'")]
    [InlineData(AdPlacement.HomeAfterForeign, -1, -1, "Sample Banner (300x250)", "font-size='21'")]
    public async Task Banner_labels_by_placement_and_draws_fluid_and_interstitial_sizes_as_medium_rectangle(
        AdPlacement placement, int width, int height, string altText, string fontSize)
    {
        var banner = await Service().GetBannerAsync(placement, new AdSize(width, height));

        Assert.Equal(altText, banner!.AltText);
        // A label ending in (300x250) marks a fallback row, which must be served as
        // MediumRectangle; otherwise the requested size comes back unchanged.
        Assert.Equal(altText.EndsWith("(300x250)") ? AdSize.MediumRectangle : new AdSize(width, height), banner.Size);
        Assert.Contains(fontSize, Svg(banner.ImageUrl));
    }

    [Fact]
    public async Task Interstitial_is_a_600x800_svg_with_a_five_second_skip_and_the_default_click_url()
    {
        var ad = await Service().GetInterstitialAsync(AdPlacement.ReaderInterstitial);

        Assert.Equal(AdRenderKind.Image, ad!.Kind);
        Assert.Equal("/subscription", ad.ClickUrl);
        Assert.Equal("Sample full-page advertisement", ad.AltText);
        Assert.Equal(5, ad.SkipAfterSeconds);
        var svg = Svg(ad.ImageUrl);
        Assert.Contains("viewBox='0 0 600 800'", svg);
        Assert.Contains("width='596' height='796'", svg);
        Assert.Contains(">Sample Interstitial Ad</text>", svg);
    }

    /// <summary>
    /// HomeTop with id 42 gives a null StoryId and no story context. StoryDetail with id 0 gives a
    /// null StoryId but keeps story context. ReaderSidebarLeft passes id 7 through.
    /// </summary>
    [Theory]
    [InlineData(AdPlacement.HomeTop, 42, null, false)]
    [InlineData(AdPlacement.StoryDetail, 0, null, true)]
    [InlineData(AdPlacement.ReaderSidebarLeft, 7, 7, true)]
    public async Task Tracker_attributes_impressions_by_placement(AdPlacement placement, int storyId, int? expectedStory, bool hasStoryContext)
    {
        var reporter = new RecordingImpressionReporter();
        await new SampleWebImpressionTracker(NullLogger<SampleWebImpressionTracker>.Instance, reporter).ReportAsync(storyId, placement);

        var payload = Assert.Single(reporter.Payloads);
        Assert.Equal(expectedStory, payload.StoryId);
        Assert.Equal(hasStoryContext, payload.HasStoryContext);
    }

    [Fact]
    public async Task Tracker_drops_unknown_placements_swallows_reporter_failures_and_needs_no_reporter()
    {
        var reporter = new RecordingImpressionReporter();
        var logger = NullLogger<SampleWebImpressionTracker>.Instance;

        // The only call using the shared reporter has an unknown placement, which is why it ends
        // empty. The other two calls pass only if no exception escapes.
        await new SampleWebImpressionTracker(logger, reporter).ReportAsync(1, (AdPlacement)999);
        await new SampleWebImpressionTracker(logger, new RecordingImpressionReporter(fail: true)).ReportAsync(1, AdPlacement.StoryDetail);
        await new SampleWebImpressionTracker(logger).ReportAsync(1, AdPlacement.StoryDetail);

        Assert.Empty(reporter.Payloads);
    }
}
