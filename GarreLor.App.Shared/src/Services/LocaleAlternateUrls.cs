namespace GarreLor.App.Shared.Services;

/// <summary>
/// Builds same-page alternate URLs for the two locales the site serves.
///
/// A single page renders English or German, and the rendering is selected by
/// the <c>?culture=</c> query parameter. Every cross-locale
/// <c>&lt;link rel="alternate" hreflang="…"&gt;</c> is therefore just this URL
/// with the culture switched — same path, same query, different selector. That is
/// what this class centralises: the three hreflang tokens, the German culture id,
/// and the separator logic that joins the parameter onto a path that may already
/// carry a query string.
/// </summary>
public static class LocaleAlternateUrls
{
    /// <summary>Hreflang token for the English rendering of a shared URL.</summary>
    public const string EnglishHreflang = "en";

    /// <summary>Hreflang token for the German rendering of a shared URL.</summary>
    public const string GermanHreflang = "de";

    /// <summary>
    /// Hreflang fallback for a URL with no single language.
    /// </summary>
    public const string DefaultHreflang = "x-default";

    /// <summary>
    /// Culture id used for the German rendering.
    /// </summary>
    public const string GermanCulture = "de-DE";

    /// <summary>
    /// The URL that renders <paramref name="pageUrl"/> under
    /// <paramref name="culture"/>: the page URL with <c>culture</c> appended as a
    /// query parameter, joined with the correct separator.
    /// </summary>
    /// <remarks>
    /// The page URL this is handed may already carry a query string — such as
    /// <c>…?year=2026&amp;month=6</c> — so the locale parameter is appended rather
    /// than written as a bare <c>?culture=</c>. Emitting a second <c>?</c> would
    /// produce a URL whose locale selector is not a real parameter.
    /// </remarks>
    public static string ForCulture(string pageUrl, string culture)
    {
        // Null or empty input is returned as is, so no lone culture query is built.
        if (string.IsNullOrEmpty(pageUrl)) return pageUrl;
        // Example: "/s" gives "/s?culture=de-DE", while "/s?year=2026" gives
        // "/s?year=2026&culture=de-DE". The culture value is appended without URL-encoding.
        var separator = pageUrl.Contains('?') ? '&' : '?';
        // The input is not checked for an existing culture parameter, so a URL that already has
        // one ends up carrying two.
        return $"{pageUrl}{separator}culture={culture}";
    }

    /// <summary>
    /// The German rendering of <paramref name="pageUrl"/>.
    /// </summary>
    /// <remarks>
    /// This is the same-page URL <see cref="ForCulture"/> builds with
    /// <see cref="GermanCulture"/>.
    /// </remarks>
    public static string German(string pageUrl) => ForCulture(pageUrl, GermanCulture);

    /// <summary>
    /// The complete group of <c>&lt;link rel="alternate"&gt;</c> URLs for
    /// <paramref name="pageUrl"/>: the English and German renderings plus the
    /// <c>x-default</c> fallback, which is the URL itself unswitched.
    /// </summary>
    public static IReadOnlyList<(string Hreflang, string Url)> Group(string pageUrl) =>
    [
        (EnglishHreflang, pageUrl),
        (GermanHreflang, German(pageUrl)),
        (DefaultHreflang, pageUrl),
    ];
}
