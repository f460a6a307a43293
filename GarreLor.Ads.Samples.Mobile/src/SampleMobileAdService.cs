using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Mobile;

/// <summary>
/// Sample mobile-oriented <see cref="IDisplayAdService"/>. Emits SVG placeholder creatives sized to the
/// requested ad unit so developers can see that size negotiation works end-to-end without any network
/// provider configured. Interstitial requests return a portrait creative so the contract can be
/// exercised on both surfaces.
/// </summary>
public sealed class SampleMobileAdService : IDisplayAdService
{
    private readonly SampleMobileAdsOptions _options;

    /// <summary>Initialises a new instance of <see cref="SampleMobileAdService"/>.</summary>
    public SampleMobileAdService(IOptions<SampleMobileAdsOptions> options) => _options = options.Value;

    /// <inheritdoc />
    public string ProviderName => "Samples.Mobile";

    /// <inheritdoc />
    public Task<BannerAd> GetBannerAsync(
        AdPlacement placement,
        AdSize preferredSize,
        CancellationToken ct = default)
    {
        // Fluid and interstitial requests fall back to a medium rectangle; explicit sizes are
        // honoured verbatim.
        var size = preferredSize.IsFluid || preferredSize.IsInterstitial ? AdSize.MediumRectangle : preferredSize;
        // The placement name is interpolated into the SVG text and the alt text, which is why it
        // is XML-escaped later.
        var label = $"Sample Mobile {placement}";
        return Task.FromResult(new BannerAd(
            placement,
            size,
            AdRenderKind.Image,
            BuildSvgDataUrl(size.Width, size.Height, label),
            _options.ClickUrl,
            $"{label} ({size.Width}x{size.Height})",
            null));
    }

    /// <inheritdoc />
    public Task<InterstitialAd> GetInterstitialAsync(
        AdPlacement placement,
        CancellationToken ct = default)
    {
        return Task.FromResult(new InterstitialAd(
            placement,
            AdRenderKind.Image,
            BuildSvgDataUrl(600, 800, "Sample Mobile Interstitial"),
            _options.ClickUrl,
            "Sample mobile full-page advertisement",
            null,
            5));
    }

    private static string BuildSvgDataUrl(int width, int height, string label)
    {
        // Font size scales with the smaller dimension, which yields sensible output for banners,
        // skyscrapers, etc.
        var safeWidth = width <= 0 ? 300 : width;
        // Zero or negative dimensions fall back to 300x250, so the viewBox and inner rect never
        // collapse or go negative; a 0x0 request draws a 300x250 creative.
        var safeHeight = height <= 0 ? 250 : height;
        // One tenth of the smaller side with a floor of 14: a 320x50 banner gets 14, a 300x250
        // rectangle gets 25, a 160x600 skyscraper gets 16.
        var fontSize = Math.Max(14, Math.Min(safeWidth, safeHeight) / 10);

        var sb = new System.Text.StringBuilder();
        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 ")
            .Append(safeWidth)
            .Append(' ')
            .Append(safeHeight)
            .Append("'>");
        sb.Append("<defs><linearGradient id='g' x1='0' y1='0' x2='1' y2='1'>");
        sb.Append("<stop offset='0' stop-color='#1f6e3b'/>");
        sb.Append("<stop offset='1' stop-color='#1c4e7b'/>");
        sb.Append("</linearGradient></defs>");
        sb.Append("<rect width='100%' height='100%' fill='url(#g)'/>");
        // The dashed border sits 2 units inside each edge, so its width and height are each 4 less
        // than the canvas.
        sb.Append("<rect x='2' y='2' width='")
            .Append(safeWidth - 4)
            .Append("' height='")
            .Append(safeHeight - 4)
            .Append("' fill='none' stroke='#ffffff' stroke-opacity='0.35' stroke-dasharray='6 4'/>");
        // The label is lifted half a font size above centre and the size line below; at 300x250
        // with font 25 they land at y 113 and 150.
        sb.Append("<text x='50%' y='")
            .Append(safeHeight / 2 - fontSize / 2)
            .Append("' dominant-baseline='middle' text-anchor='middle' fill='#ffffff' font-family='system-ui,sans-serif' font-size='")
            .Append(fontSize)
            .Append("' font-weight='700'>")
            .Append(EscapeXml(label))
            .Append("</text>");
        // Secondary text is 4 smaller than the label but never below 10.
        sb.Append("<text x='50%' y='")
            .Append(safeHeight / 2 + fontSize)
            .Append("' dominant-baseline='middle' text-anchor='middle' fill='#ffffff' fill-opacity='0.8' font-family='system-ui,sans-serif' font-size='")
            .Append(Math.Max(10, fontSize - 4))
            .Append("'>")
            .Append(safeWidth)
            .Append('x')
            .Append(safeHeight)
            .Append("</text>");
        sb.Append("</svg>");

        // The whole markup is percent-encoded, so the quotes, angle brackets and '#' in colours
        // and the gradient reference survive inside the data URL.
        return "data:image/svg+xml;utf8," + Uri.EscapeDataString(sb.ToString());
    }

    /// <summary>
    /// Only the label needs escaping because it carries the placement name; attributes use single
    /// quotes and the label sits in element text, so quote characters are left alone.
    /// </summary>
    private static string EscapeXml(string s) => s
        .Replace("&", "&amp;")
        .Replace("<", "&lt;")
        .Replace(">", "&gt;");
}
