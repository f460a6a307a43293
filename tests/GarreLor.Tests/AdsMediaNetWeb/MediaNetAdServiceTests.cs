/*
 * Checks the Media.net web provider registered from Ads:MediaNet:Web settings. A banner needs both
 * a customer id and a non-blank tag id for the placement. Given both, the service renders a div
 * and a loadTag call that share an element id built from the placement and tag. It passes the size
 * as WIDTHxHEIGHT and uses 300x250 whenever either dimension is not positive.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.MediaNet.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AdsMediaNetWeb;

public class MediaNetAdServiceTests
{
    /// <summary>
    /// Prefixes each key with the provider section, so tests pass only the leaf names.
    /// </summary>
    private static ServiceProvider Provider(params (string Key, string Value)[] settings)
    {
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(s => new KeyValuePair<string, string?>("Ads:MediaNet:Web:" + s.Key, s.Value)))
            .Build();
        return new ServiceCollection().AddMediaNetAdProvider(config).BuildServiceProvider();
    }

    [Fact]
    public async Task AddMediaNetAdProvider_serves_a_loadTag_snippet_for_a_configured_placement()
    {
        // The lower-case storydetail key still serves StoryDetail, so tag ids are looked up
        // case-insensitively.
        using var sp = Provider(("CustomerId", "cust1"), ("TestMode", "true"), ("TagIds:storydetail", "ABC"));
        using var scope = sp.CreateScope();

        var display = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();
        Assert.Same(scope.ServiceProvider.GetRequiredService<MediaNetAdService>(), display);

        var ad = await display.GetBannerAsync(AdPlacement.StoryDetail, AdSize.Leaderboard);

        Assert.NotNull(ad);
        Assert.Equal(AdRenderKind.Html, ad.Kind);
        Assert.Equal(AdSize.Leaderboard, ad.Size);
        // The element id is "mn-" followed by the placement and the tag id, all lowercased.
        // loadTag gets the same id so the script can fill that div.
        Assert.Contains("<div id=\"mn-storydetail-abc\" data-os-network=\"MediaNet\" data-os-placement=\"StoryDetail\" data-os-test=\"on\"></div>", ad.Html);
        // The size argument is the Leaderboard's 728 by 90, and the tag id keeps its original
        // case.
        Assert.Contains("window._mNDetails.loadTag(\"mn-storydetail-abc\",\"728x90\",\"ABC\")", ad.Html);
        Assert.Null(await display.GetInterstitialAsync(AdPlacement.ReaderInterstitial));
    }

    [Theory]
    [InlineData(null, "ABC")]       // no customer id
    [InlineData("  ", "ABC")]       // blank customer id
    [InlineData("cust1", null)]     // placement missing from TagIds
    [InlineData("cust1", " ")]      // placement mapped to a blank tag id
    public async Task Missing_ids_yield_no_ad(string? customerId, string? tagId)
    {
        var settings = new List<(string, string)>();
        if (customerId is not null) settings.Add(("CustomerId", customerId));
        if (tagId is not null) settings.Add(("TagIds:StoryDetail", tagId));
        // A HomeTop tag is always present, so each no-fill comes from the StoryDetail case itself
        // and not from an empty map.
        settings.Add(("TagIds:HomeTop", "OTHER"));
        using var sp = Provider(settings.ToArray());

        var ad = await sp.CreateScope().ServiceProvider.GetRequiredService<IDisplayAdService>()
            .GetBannerAsync(AdPlacement.StoryDetail, AdSize.MediumRectangle);

        Assert.Null(ad);
    }

    [Theory]
    [InlineData(0, 0)]    // fluid
    [InlineData(-1, -1)]  // interstitial
    [InlineData(0, 90)]   // non-positive width
    [InlineData(728, -5)] // non-positive height
    public async Task Unsupported_sizes_fall_back_to_300x250(int width, int height)
    {
        using var sp = Provider(("CustomerId", "cust1"), ("TagIds:HomeTop", "T1"));

        var ad = await sp.CreateScope().ServiceProvider.GetRequiredService<IDisplayAdService>()
            .GetBannerAsync(AdPlacement.HomeTop, new AdSize(width, height));

        Assert.NotNull(ad);
        Assert.Contains("loadTag(\"mn-hometop-t1\",\"300x250\",\"T1\")", ad.Html);
        // TestMode is not set here, so the markup carries no test attribute.
        Assert.DoesNotContain("data-os-test", ad.Html);
    }
}
