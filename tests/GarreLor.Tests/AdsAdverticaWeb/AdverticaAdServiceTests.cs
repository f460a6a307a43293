/*
 * Checks the Advertica display provider through its DI registration. Build adds the provider and
 * then, as the host does, a scoped SlotSource that yields the tag only for StoryDetail. The tests
 * read the slot HTML that the provider builds around that tag, with a base64 tag attribute, an
 * optional story attribute and an optional reserved height, and they cover the cases that give no
 * fill.
 */
using System.Text;
using System.Text.RegularExpressions;
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Advertica.Web;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AdsAdverticaWeb;

public class AdverticaAdServiceTests
{
    private sealed class SlotSource(string? tag) : IAdverticaRuntimeSource
    {
        public bool HasLiveSnapshot => true;
        public string? GetTag(AdPlacement placement) => placement == AdPlacement.StoryDetail ? tag : null;
    }

    /// <summary>Wires Advertica as the host does: the provider first, then the host's scoped runtime source.</summary>
    private static ServiceProvider Build(string? tag, bool hostSource = true)
    {
        // The host source is registered after the provider, so a single resolve returns it in
        // place of any earlier registration.
        var services = new ServiceCollection().AddAdverticaAdProvider();
        if (hostSource)
        {
            services.AddScoped<IAdverticaRuntimeSource>(_ => new SlotSource(tag));
        }

        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task Serves_the_operator_tag_in_one_slot_through_its_registration()
    {
        // Quotes and a non-ASCII character make the round trip check that the tag is carried as
        // base64 of its UTF-8 bytes, not as raw markup.
        const string tag = "<script src=\"https://x.test/a.js\"></script><b>é</b>";
        using var sp = Build(tag);
        using var scope = sp.CreateScope();
        var display = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();
        // Within one scope the interface and the concrete type resolve to the same instance.
        Assert.Same(scope.ServiceProvider.GetRequiredService<AdverticaAdService>(), display);

        var banner = await display.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MediumRectangle);

        Assert.Equal("Advertica", display.ProviderName);
        Assert.NotNull(banner);
        Assert.Equal(AdRenderKind.Html, banner.Kind);
        Assert.StartsWith("<div class=\"os-advertica-slot\" data-os-network=\"Advertica\" data-os-placement=\"StoryDetail\"", banner.Html);
        var encoded = Regex.Match(banner.Html!, "data-os-tag=\"([^\"]*)\"").Groups[1].Value;
        Assert.Equal(tag, Encoding.UTF8.GetString(Convert.FromBase64String(encoded)));
        // MediumRectangle is 250 high, so the slot reserves that height.
        Assert.Contains("style=\"min-height:250px\"", banner.Html);
        // The provider serves banners only; interstitials come back null.
        Assert.Null(await display.GetInterstitialAsync(AdPlacement.StoryDetail));
    }

    /// <summary>
    /// Null or whitespace tags and a missing host source all give a null banner.
    /// </summary>
    [Theory]
    [InlineData(null, true)]   // no row, or a disabled row: the source yields no tag
    [InlineData("   ", true)]  // a blank snippet
    [InlineData("<b>x</b>", false)] // no host source: the default registration fills nothing
    public async Task No_resolved_tag_is_no_fill(string? tag, bool hostSource)
    {
        using var sp = Build(tag, hostSource);
        using var scope = sp.CreateScope();

        Assert.Null(await scope.ServiceProvider.GetRequiredService<IDisplayAdService>()
            .GetBannerAsync(AdPlacement.StoryDetail, AdSize.MediumRectangle));
    }

    /// <summary>
    /// Story 42 at 300x250 gets both attributes; id 0 adds no story attribute, and a 0x0 fluid size
    /// reserves 100px; a negative id with the -1x-1 interstitial size adds neither; 320x0 keeps the
    /// story but reserves no height.
    /// </summary>
    [Theory]
    [InlineData(42, 300, 250, " data-os-cv=\"story-42\"", " style=\"min-height:250px\"")]
    [InlineData(0, 0, 0, null, " style=\"min-height:100px\"")]   // no story; fluid reserves 100px
    [InlineData(-3, -1, -1, null, null)]                          // interstitial size reserves nothing
    [InlineData(7, 320, 0, " data-os-cv=\"story-7\"", null)]      // zero height: the tag sizes the slot
    public async Task Story_attribution_and_reserved_height_ride_on_the_slot(
        int storyId, int width, int height, string? expectedCv, string? expectedStyle)
    {
        using var sp = Build("<i>ad</i>");
        using var scope = sp.CreateScope();
        var attributable = Assert.IsAssignableFrom<IStoryAttributableDisplayAdService>(
            scope.ServiceProvider.GetRequiredService<IDisplayAdService>());

        var html = (await attributable.GetBannerAsync(AdPlacement.StoryDetail, new AdSize(width, height), storyId))!.Html!;

        // Absence is checked as well as presence, so a null expectation means the attribute must
        // not appear at all.
        Assert.Equal(expectedCv is not null, html.Contains("data-os-cv="));
        Assert.Equal(expectedStyle is not null, html.Contains("style="));
        if (expectedCv is not null) Assert.Contains(expectedCv, html);
        if (expectedStyle is not null) Assert.Contains(expectedStyle, html);
    }
}
