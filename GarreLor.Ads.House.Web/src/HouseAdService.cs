/*
 * Serves house banners by reading the source's cached creatives and reader language, narrowing
 * them with HouseAdRotation.ForLanguage, and letting the shared rotation pick one with its
 * per-placement counter. A picked creative is recorded as an impression when a sink exists, then
 * rendered into a single inline anchor whose copy is HTML-encoded and whose colors pass the hex
 * check. An empty pick logs a no-fill and returns null. Interstitials are never served.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.House.Web;

/// <summary>
/// The house display provider — a self-hosted fallback rendering
/// house creatives INLINE in the markup.
///
/// <para>
/// Returns null (no-fill) when no creative suits the request; otherwise a
/// banner whose link points at the house redirector <c>/go/house/{id}</c>.
/// </para>
/// </summary>
public sealed class HouseAdService(
    IHouseAdSource source,
    HouseAdRotation rotation,
    IHouseAdImpressionSink? impressions = null,
    ILogger<HouseAdService>? logger = null,
    string? absoluteOrigin = null) : IDisplayAdService
{
    /// <summary>The network name stamped on house ads.</summary>
    public const string NetworkName = "House";

    private readonly IHouseAdSource _source = source;
    private readonly HouseAdRotation _rotation = rotation;
    private readonly IHouseAdImpressionSink? _impressions = impressions;
    private readonly ILogger<HouseAdService> _logger = logger ?? NullLogger<HouseAdService>.Instance;
    /// <summary>
    /// A blank origin becomes null, which keeps links relative and opens them in a new window;
    /// otherwise trailing slashes are trimmed so joining it with "/go/house/" yields a single
    /// slash.
    /// </summary>
    private readonly string? _absoluteOrigin = string.IsNullOrWhiteSpace(absoluteOrigin) ? null : absoluteOrigin.TrimEnd('/');

    /// <inheritdoc />
    public string ProviderName => "House ads";

    /// <inheritdoc />
    public Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        // Current is read once, and its full count is kept for logging, so an empty cache can be
        // told apart from a language that has no matching creative.
        var all = _source.Current;
        var pool = HouseAdRotation.ForLanguage(all, _source.CurrentLanguage);
        // The placement's string form keys the rotation counter, so every placement cycles through
        // the pool independently; null means the language-filtered pool was empty.
        var creative = _rotation.Next(placement.ToString(), pool);
        if (creative is null)
        {
            LogNoFill(placement, all.Count);
            return Task.FromResult<BannerAd?>(null);
        }

        // The request's language is recorded, not the creative's, so a language-neutral creative
        // is logged under the reader's language.
        _impressions?.RecordImpression(creative.Id, placement, _source.CurrentLanguage);

        string html = BuildHtml(creative, placement, preferredSize, _absoluteOrigin);
        return Task.FromResult<BannerAd?>(new BannerAd(
            placement, preferredSize, AdRenderKind.Html, Html: html));
    }

    private void LogNoFill(AdPlacement placement, int cachedCount)
    {
        // A missing language is logged and claimed under "(none)", so all readers without a
        // language share one warning.
        var language = _source.CurrentLanguage ?? "(none)";

        // Nothing at all cached: not actionable, so not Warning-level noise.
        if (cachedCount == 0)
        {
            _logger.LogDebug(
                "House ads no-fill for {Placement}: the creative cache holds nothing enabled " +
                "(or has not been primed on this replica yet).",
                placement);
            return;
        }

        // Only the first no-fill per language (case-insensitive) in the rotation instance warns;
        // every later one drops to Debug, since the rotation holds the claimed set.
        if (!_rotation.TryClaimBlackoutWarning(language))
        {
            _logger.LogDebug(
                "House ads no-fill for {Placement}: no enabled creative for language {Language}.",
                placement, language);
            return;
        }

        _logger.LogWarning(
            "House ads are DARK for language {Language}: {Total} enabled creative(s) exist but none is written in it"
            + " and none is language-neutral, so EVERY house placement no-fills for these readers. Add a creative"
            + " for this language — or a language-neutral one — at /management/ads. Reported once per language per process.",
            language, cachedCount);
    }

    /// <inheritdoc />
    public Task<InterstitialAd?> GetInterstitialAsync(AdPlacement placement, CancellationToken ct = default)
        => Task.FromResult<InterstitialAd?>(null);

    internal static string BuildHtml(HouseCreative c, AdPlacement placement, AdSize size, string? absoluteOrigin)
    {
        var layout = ResolveLayout(size);
        var brand = WebUtility.HtmlEncode(c.Brand);
        var displayName = WebUtility.HtmlEncode(c.DisplayName);
        var headline = WebUtility.HtmlEncode(c.Headline);
        var subHeadline = WebUtility.HtmlEncode(c.SubHeadline);
        var callToAction = WebUtility.HtmlEncode(c.CallToAction);
        var logo = WebUtility.HtmlEncode(c.LogoUrl);

        // Without an origin this is empty, so the href starts at "/go/house/{id}".
        var absolute = absoluteOrigin?.TrimEnd('/') ?? string.Empty;

        // With an absolute origin the anchor is marked external instead of
        // opening a new window.
        var targetAttr = absoluteOrigin is null
            ? " target=\"_blank\""
            : " data-os-external=\"1\"";

        // Fallbacks chain through validated values: with every color blank, both gradient stops
        // are #1f2937, the text, accent and CTA background are #ffffff, and the CTA text is
        // #1f2937, giving an inverted button.
        var gradientStart = SafeColor(c.GradientStart, "#1f2937");
        var gradientEnd = SafeColor(c.GradientEnd, gradientStart);
        var textColor = SafeColor(c.TextColor, "#ffffff");
        var accentColor = SafeColor(c.AccentColor, textColor);
        var ctaBackground = SafeColor(c.CtaBackground, textColor);
        var ctaTextColor = SafeColor(c.CtaTextColor, gradientStart);

        var sb = new System.Text.StringBuilder();
        sb.Append("<a class=\"os-house os-house--").Append(layout).Append("\"")
          .Append(" href=\"").Append(absolute).Append("/go/house/").Append(c.Id)
          .Append("?p=").Append(WebUtility.UrlEncode(placement.ToString())).Append("\"")
          .Append(targetAttr)
          .Append(" rel=\"noopener sponsored\"")
          .Append(" data-os-network=\"" + NetworkName + "\"")
          .Append(" data-os-placement=\"").Append(placement).Append("\"")
          .Append(" data-os-house-brand=\"").Append(brand).Append("\"")
          .Append(" aria-label=\"").Append(displayName).Append(": ").Append(headline).Append("\"")
          .Append(" style=\"--osh-g1:").Append(gradientStart)
          .Append(";--osh-g2:").Append(gradientEnd)
          .Append(";--osh-text:").Append(textColor)
          .Append(";--osh-accent:").Append(accentColor)
          .Append(";--osh-cta-bg:").Append(ctaBackground)
          .Append(";--osh-cta-fg:").Append(ctaTextColor)
          .Append("\">");

        // Only root-relative logos get the origin prefixed; "/img/a.png" becomes origin +
        // "/img/a.png", while full URLs and the no-origin case pass unchanged.
        sb.Append("<img class=\"os-house__logo\" src=\"").Append(logo.StartsWith('/') ? absolute : string.Empty).Append(logo)
          .Append("\" alt=\"").Append(displayName).Append(" logo\" loading=\"lazy\" decoding=\"async\" />");
        sb.Append("<span class=\"os-house__copy\">");
        sb.Append("<span class=\"os-house__headline\">").Append(headline).Append("</span>");
        // The sub-headline span is left out entirely when the encoded text is empty.
        if (subHeadline.Length > 0)
        {
            sb.Append("<span class=\"os-house__sub\">").Append(subHeadline).Append("</span>");
        }
        sb.Append("</span>");
        sb.Append("<span class=\"os-house__cta\">").Append(callToAction).Append("</span>");

        sb.Append("</a>");

        return sb.ToString();
    }

    /// <summary>Resolves a size to a layout class by its aspect ratio.</summary>
    private static string ResolveLayout(AdSize size)
    {
        // Tall, narrow slots such as 160x600 become "sky", broad, short ones such as 728x90 become
        // "wide", and anything else, including 300x250 or zero dimensions, is "block".
        if (size.Height >= 400 && size.Width > 0 && size.Width <= 200)
        {
            return "sky";
        }
        if (size.Width >= 468 && size.Height > 0 && size.Height <= 160)
        {
            return "wide";
        }
        return "block";
    }

    /// <summary>Short or long hex colors only — anything else falls back, so an
    /// entered value can never break the inline style attribute open.</summary>
    internal static string SafeColor(string? value, string fallback)
    {
        // Surrounding whitespace is trimmed first, so " #abc " returns "#abc".
        var v = (value ?? string.Empty).Trim();
        // Only "#" plus 3 or 6 hex digits (either case) pass; "red", "#abcd" and "#12345g" all
        // return the fallback.
        if ((v.Length == 4 || v.Length == 7) && v[0] == '#')
        {
            for (var i = 1; i < v.Length; i++)
            {
                if (!Uri.IsHexDigit(v[i]))
                {
                    return fallback;
                }
            }
            return v;
        }
        return fallback;
    }
}
