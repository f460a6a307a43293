/*
 * Produces placeholder display ads without any ad network. Banners and an interstitial are built
 * in memory as SVG images, encoded into data URLs and returned as already-completed tasks.
 * GetBannerAsync chooses a size and a label for the placement, GetInterstitialAsync uses a fixed
 * 600x800 canvas, and both draw through BuildSvgDataUrl. The click target for every ad comes from
 * SampleWebAdsOptions, read once when the service is constructed.
 */
using System.Text;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Web;

/// <summary>
/// Sample web provider that always returns static SVG banners and an SVG interstitial.
/// Intended for dev/testing of placements and click-through routes.
/// </summary>
public sealed class SampleWebAdService : IDisplayAdService
{
    private readonly SampleWebAdsOptions _options;

    /// <summary>
    /// The options value is read once here, so configuration changes after construction do not
    /// reach this instance.
    /// </summary>
    public SampleWebAdService(IOptions<SampleWebAdsOptions> options) => _options = options.Value;

    public string ProviderName => "Samples.Web";

    public Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        // Fluid and interstitial sizes have no fixed banner dimensions, so both fall back to
        // MediumRectangle and every other size is used unchanged.
        var size = preferredSize.IsFluid || preferredSize.IsInterstitial
            ? AdSize.MediumRectangle
            : preferredSize;

        var label = placement switch
        {
            AdPlacement.HomeTop => "Sample Home Banner",
            AdPlacement.CategoryInGrid => "Sample Inline Banner",
            AdPlacement.CategoryTop => "Sample Category Banner",
            AdPlacement.MyStoriesTop => "Sample Dashboard Banner",
            AdPlacement.StoryDetail => "Sample Detail Banner",
            _ => "Sample Banner",
        };

        var bannerResult = new BannerAd(
            placement,
            size,
            AdRenderKind.Image,
            BuildSvgDataUrl(size.Width, size.Height, label),
            _options.ClickUrl,
            $"{label} ({size.Width}x{size.Height})");

        // The result is never null even though the return type allows it, so callers always get a
        // banner from this provider.
        return Task.FromResult<BannerAd?>(bannerResult);
    }

    public Task<InterstitialAd?> GetInterstitialAsync(AdPlacement placement, CancellationToken ct = default)
    {
        var result = new InterstitialAd(
            placement,
            AdRenderKind.Image,
            BuildSvgDataUrl(600, 800, "Sample Interstitial Ad"),
            _options.ClickUrl,
            AltText: "Sample full-page advertisement",
            SkipAfterSeconds: 5);

        return Task.FromResult<InterstitialAd?>(result);
    }

    private static string BuildSvgDataUrl(int width, int height, string label)
    {
        // Zero or negative dimensions fall back to a 300x250 canvas, so the SVG always has a
        // positive viewBox.
        var w = width <= 0 ? 300 : width;
        var h = height <= 0 ? 250 : height;
        // The font is a tenth of the shorter side, but never below 14: 600x800 gives 60, and
        // 728x90 gives 9, which is raised to 14.
        var fontSize = Math.Max(14, Math.Min(w, h) / 10);

        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {w} {h}'>");
        sb.Append("<defs><linearGradient id='g' x1='0' y1='0' x2='1' y2='1'>");
        sb.Append("<stop offset='0' stop-color='#3b1f6e'/>");
        sb.Append("<stop offset='1' stop-color='#7b1c4e'/>");
        sb.Append("</linearGradient></defs>");
        sb.Append($"<rect width='100%' height='100%' fill='url(#g)'/>");
        sb.Append($"<rect x='2' y='2' width='{w - 4}' height='{h - 4}' fill='none' stroke='#ffffff' stroke-opacity='0.35' stroke-dasharray='6 4'/>");
        // The label is drawn just above the centre and the size line below it, using integer
        // division: for 600x800 the label sits at y 370 and the size text at y 460 with font 56.
        sb.Append($"<text x='50%' y='{h / 2 - fontSize / 2}' dominant-baseline='middle' text-anchor='middle' fill='#ffffff' font-family='system-ui,sans-serif' font-size='{fontSize}' font-weight='700'>{EscapeXml(label)}</text>");
        sb.Append($"<text x='50%' y='{h / 2 + fontSize}' dominant-baseline='middle' text-anchor='middle' fill='#ffffff' fill-opacity='0.8' font-family='system-ui,sans-serif' font-size='{Math.Max(10, fontSize - 4)}'>{w}x{h}</text>");
        sb.Append("</svg>");

        // Percent-encoding is needed because characters in the SVG, such as the '#' in the colours
        // and in url(#g), would otherwise be read as URL syntax and cut the data URL short.
        return "data:image/svg+xml;utf8," + Uri.EscapeDataString(sb.ToString());
    }

    /// <summary>
    /// The ampersand is replaced first, so the '&amp;' in the entities added for '&lt;' and '&gt;'
    /// is not escaped a second time.
    /// </summary>
    private static string EscapeXml(string s) =>
        s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}

/// <summary>Configuration for the sample web provider.</summary>
public class SampleWebAdsOptions
{
    /// <summary>
    /// AddSampleWebAdProvider binds the options to this configuration section.
    /// </summary>
    public const string SectionName = "Ads:Samples:Web";

    /// <summary>
    /// This relative path is the click target whenever the configuration section sets no ClickUrl.
    /// </summary>
    public string ClickUrl { get; set; } = "/subscription";
}
