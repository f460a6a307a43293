/*
 * Covers the house ad provider. A host IHouseAdSource supplies the creatives and the reader's
 * language. A shared HouseAdRotation picks one creative per placement. HouseAdService renders it
 * as an HTML link and records the impression in an IHouseAdImpressionSink. The tests check
 * registration, weighted rotation order, language filtering, and the no-fill and warning behaviour
 * when no creative fits the reader's language. They also check how the markup picks a layout from
 * the size and sanitises copy and colours.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.House.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GarreLor.Tests.AdsHouseWeb;

public class HouseAdTests
{
    /// <summary>
    /// A fixed source that returns the same creatives and language on every read.
    /// </summary>
    private sealed class TestSource(string? language, params HouseCreative[] creatives) : IHouseAdSource
    {
        public IReadOnlyList<HouseCreative> Current => creatives;
        public string? CurrentLanguage => language;
    }

    /// <summary>
    /// Keeps every impression in call order so a test can compare the whole list.
    /// </summary>
    private sealed class TestSink : IHouseAdImpressionSink
    {
        public List<(int Id, AdPlacement Placement, string? Language)> Calls { get; } = [];
        public void RecordImpression(int houseAdId, AdPlacement placement, string? language) => Calls.Add((houseAdId, placement, language));
    }

    /// <summary>
    /// Records only each call's log level, which is enough to count warnings against debug entries.
    /// </summary>
    private sealed class TestLogger : ILogger<HouseAdService>
    {
        public List<LogLevel> Levels { get; } = [];
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) => Levels.Add(logLevel);
    }

    /// <summary>
    /// Everything except the id, language, weight, sort order, headline and gradient colours is
    /// fixed. The colours default to valid hex so that markup tests can swap in bad ones.
    /// </summary>
    private static HouseCreative Creative(int id, string? language = null, int weight = 1, int sortOrder = 0,
        string headline = "Read more", string gradientStart = "#112233", string gradientEnd = "#445566") =>
        new(id, "Brand" + id, "Name" + id, "https://example.test", "/img/logo.png", headline, "", "Go",
            gradientStart, gradientEnd, "#abc", "#ffffff", "#000000", "#ffffff", language, weight, sortOrder);

    [Fact]
    public async Task AddHouseAdProvider_serves_a_house_banner_from_the_host_source_and_records_it()
    {
        var sink = new TestSink();
        var services = new ServiceCollection();
        services.AddScoped<IHouseAdSource>(_ => new TestSource("en", Creative(7, "en")));
        services.AddSingleton<IHouseAdImpressionSink>(sink);
        // The delegate supplies the site base URL. The expected markup prefixes it to both the
        // click-through path and the relative logo path.
        services.AddHouseAdProvider(_ => "https://garrelor.test/");
        using var sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();

        var display = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();
        var banner = await display.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MediumRectangle);

        Assert.Same(scope.ServiceProvider.GetRequiredService<HouseAdService>(), display);
        Assert.NotNull(banner);
        Assert.Equal(AdRenderKind.Html, banner.Kind);
        // Clicks go through the site's /go/house/{id} route, with the placement as a query value,
        // not straight to the creative's own URL.
        Assert.Contains("href=\"https://garrelor.test/go/house/7?p=StoryDetail\" data-os-external=\"1\"", banner.Html);
        Assert.Contains("src=\"https://garrelor.test/img/logo.png\"", banner.Html);
        Assert.Equal([(7, AdPlacement.StoryDetail, (string?)"en")], sink.Calls);
    }

    [Fact]
    public async Task AddHouseAdProvider_without_a_host_source_no_fills()
    {
        // No IHouseAdSource is registered. The provider still resolves and simply returns no
        // banner.
        using var sp = new ServiceCollection().AddHouseAdProvider().BuildServiceProvider();
        using var scope = sp.CreateScope();

        Assert.Null(await scope.ServiceProvider.GetRequiredService<IDisplayAdService>().GetBannerAsync(AdPlacement.HomeTop, AdSize.Leaderboard));
    }

    [Fact]
    public void Rotation_repeats_by_weight_in_sort_order_with_one_counter_per_placement()
    {
        var rotation = new HouseAdRotation();
        // Sort order 0 puts creative 3 first. The two sort-order-1 creatives follow, with 1 before
        // 2, and each appears once per unit of weight. Weight 0 still gives creative 1 one turn,
        // so the cycle is 3,1,2,2 and the fifth call wraps to 3.
        HouseCreative[] pool = [Creative(2, weight: 2, sortOrder: 1), Creative(1, weight: 0, sortOrder: 1), Creative(3, sortOrder: 0)];

        var home = Enumerable.Range(0, 5).Select(_ => rotation.Next("HomeTop", pool)!.Id).ToArray();

        Assert.Equal([3, 1, 2, 2, 3], home);
        // StoryDetail has its own counter, so it starts at the first entry, 3.
        Assert.Equal(3, rotation.Next("StoryDetail", pool)!.Id);
        // The counter (now 1) wraps into a shrunken pool instead of running past it.
        Assert.Equal(1, rotation.Next("HomeTop", [Creative(1)])!.Id);
        // An empty pool gives null rather than throwing.
        Assert.Null(rotation.Next("HomeTop", []));
    }

    [Theory]
    [InlineData("DE", new[] { 2 })]
    [InlineData("fr", new[] { 3, 4 })]
    [InlineData(null, new[] { 3, 4 })]
    public void ForLanguage_prefers_the_readers_own_creatives_else_neutral_ones(string? language, int[] expected)
    {
        // A creative with a null or whitespace language counts as neutral. A reader language that
        // matches creatives gets only those, matched case-insensitively ("DE" finds "de"). Any
        // other language, or none, gets the neutral ones.
        HouseCreative[] all = [Creative(1, "en"), Creative(2, "de"), Creative(3), Creative(4, " ")];

        Assert.Equal(expected, HouseAdRotation.ForLanguage(all, language).Select(c => c.Id));
    }

    [Fact]
    public async Task A_language_gap_no_fills_without_backfill_or_impression_and_warns_once_per_language()
    {
        var sink = new TestSink();
        var logger = new TestLogger();
        var rotation = new HouseAdRotation();
        // Both services share one rotation, which holds the per-language warning claims.
        var french = new HouseAdService(new TestSource("fr", Creative(1, "en")), rotation, sink, logger);
        var empty = new HouseAdService(new TestSource("de"), rotation, sink, logger);

        Assert.Null(await french.GetBannerAsync(AdPlacement.HomeTop, AdSize.Leaderboard));
        Assert.Null(await french.GetBannerAsync(AdPlacement.CategoryTop, AdSize.Leaderboard));
        Assert.Null(await empty.GetBannerAsync(AdPlacement.HomeTop, AdSize.Leaderboard));

        Assert.Empty(sink.Calls);
        // Only the French gap warns, and its repeat drops to debug. The German service has no
        // creatives at all and logs at debug without claiming a warning. That is why "de" can
        // still be claimed below, while "FR" is refused because "fr" was already claimed, ignoring
        // case.
        Assert.Equal([LogLevel.Warning, LogLevel.Debug, LogLevel.Debug], logger.Levels);
        Assert.True(rotation.TryClaimBlackoutWarning("de"));
        Assert.False(rotation.TryClaimBlackoutWarning("FR"));
    }

    [Fact]
    public async Task A_neutral_creative_records_the_readers_language()
    {
        var sink = new TestSink();
        // The neutral creative has no language of its own, so the sink receives the reader's "fr"
        // instead.
        var service = new HouseAdService(new TestSource("fr", Creative(5)), new HouseAdRotation(), sink);

        Assert.NotNull(await service.GetBannerAsync(AdPlacement.AuthorsInList, AdSize.MediumRectangle));
        Assert.Equal([(5, AdPlacement.AuthorsInList, (string?)"fr")], sink.Calls);
    }

    [Theory]
    [InlineData(160, 600, "sky")]
    [InlineData(728, 90, "wide")]
    [InlineData(300, 250, "block")]
    [InlineData(0, 0, "block")]
    public async Task Markup_layout_follows_the_size(int width, int height, string layout)
    {
        // No base URL is registered here, so the link in the markup stays relative.
        var service = new HouseAdService(new TestSource(null, Creative(1)), new HouseAdRotation());

        var banner = await service.GetBannerAsync(AdPlacement.HomeTop, new AdSize(width, height));

        // 300x250 and the zero size both fall back to the block layout.
        Assert.StartsWith($"<a class=\"os-house os-house--{layout}\" href=\"/go/house/1?p=HomeTop\" target=\"_blank\"", banner!.Html);
    }

    [Fact]
    public async Task Markup_encodes_copy_and_replaces_unsafe_colors_with_fallbacks()
    {
        // The bad colours are a CSS injection attempt, a non-hex digit and a four-digit hex. The
        // accent is padded with spaces.
        var creative = Creative(1, headline: "<b>Tom & Jerry</b>", gradientStart: "red;background:url(x)", gradientEnd: "#12345g") with
        {
            AccentColor = " #ABC ",
            CtaBackground = "#abcd",
        };
        var service = new HouseAdService(new TestSource(null, creative), new HouseAdRotation());

        var html = (await service.GetBannerAsync(AdPlacement.HomeTop, AdSize.MediumRectangle))!.Html!;

        Assert.Contains("&lt;b&gt;Tom &amp; Jerry&lt;/b&gt;", html);
        // Both gradients fall back to #1f2937 and the CTA background to #ffffff. The padded accent
        // is kept as #ABC, so three- and six-digit hex pass after trimming and #abcd does not.
        Assert.Contains("--osh-g1:#1f2937;--osh-g2:#1f2937;--osh-text:#ffffff;--osh-accent:#ABC;--osh-cta-bg:#ffffff;", html);
        Assert.DoesNotContain("url(x)", html);
    }
}
