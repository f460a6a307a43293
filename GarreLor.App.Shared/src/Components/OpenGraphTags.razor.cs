using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using System.Net;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Emits a complete set of head meta tags every page should ship for SEO and
/// social sharing: a <c>PageTitle</c> for the browser tab and SERP title bar,
/// a <c>description</c>, a <c>canonical</c> link (avoids duplicate-content
/// penalties from query-string / slug variants of the same page), the full
/// OpenGraph <c>og:*</c> set (title, description, type, url, image, locale)
/// for rich link previews on Messenger / Telegram / iMessage / Slack / etc.,
/// and a parallel set of <c>twitter:*</c> meta tags. Pass an inline whitespace-free JSON payload
/// at <see cref="JsonLdDocument"/> for any JSON-LD structured data; the component
/// splices it into a <c>&lt;script type="application/ld+json"&gt;</c> tag.
/// </summary>
public class OpenGraphTags : ComponentBase
{
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

    /// <summary>Page title; the &lt;title&gt; element becomes <c>"{Title} — GarreLor"</c> when the supplied value doesn't already mention GarreLor.</summary>
    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    /// <summary>Meta description; should be 120-200 chars. Used by search engines and as a fallback preview text by social platforms.</summary>
    [Parameter, EditorRequired]
    public string Description { get; set; } = string.Empty;

    /// <summary>Absolute URL of this page (canonical + OG url). Used as the per-resource primary key for crawlers.</summary>
    [Parameter, EditorRequired]
    public string PageUrl { get; set; } = string.Empty;

    /// <summary>OpenGraph type — defaults to <c>website</c>. Use <c>article</c> for chapter / book detail pages, <c>profile</c> for author / public-person pages.</summary>
    [Parameter]
    public string Type { get; set; } = "website";

    /// <summary>Absolute URL of the cover image used in link previews. Falls back to a default GarreLor logo URL when omitted.</summary>
    [Parameter]
    public string? ImageUrl { get; set; }

    /// <summary>Alt text for the OG image / Twitter card image. Falls back to a localized caption on articles, otherwise to the full title, when omitted.</summary>
    [Parameter]
    public string? ImageAlt { get; set; }

    /// <summary>OpenGraph locale — default <c>en_US</c>; pass <c>de_DE</c> on the German mirror pages.</summary>
    [Parameter]
    public string Locale { get; set; } = "en_US";

    /// <summary>Author byline used as <c>article:author</c> on chapter / book detail pages. Renders nothing when omitted.</summary>
    [Parameter]
    public string? ArticleAuthor { get; set; }

    /// <summary>Publish time emitted as <c>article:published_time</c> in ISO 8601. Renders nothing when omitted or when the page is not an article.</summary>
    [Parameter]
    public DateTime? ArticlePublishedTime { get; set; }

    /// <summary>Optional section / category emitted as <c>article:section</c>.</summary>
    [Parameter]
    public string? ArticleSection { get; set; }

    /// <summary>
    /// Inline JSON-LD document (already minified) to emit as a
    /// <c>&lt;script type="application/ld+json"&gt;</c> tag inside
    /// <c>&lt;head&gt;</c>. The caller is responsible for producing
    /// well-formed JSON; the component only writes every <c>&lt;</c> as the
    /// JSON escape <c>\u003c</c> so the payload cannot end the script element.
    /// </summary>
    [Parameter]
    public string? JsonLdDocument { get; set; }

    /// <summary>Optional inner content appended after the head meta tags. Rarely used today.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Optional custom robots-meta directive. When set, the page emits a <c>&lt;meta name="robots" content="..."&gt;</c> tag inside <c>&lt;head&gt;</c>; leave null and Google applies its default <c>index, follow</c>. Pages that should NEVER be indexed (auth flows, user dashboards, promo campaign landings, error 404 pages) should pass <c>"noindex,nofollow"</c> or the more granular <c>"noindex,follow"</c> (drop the link-juice penalty for inbound links from indexed pages). Pass values verbatim — caller is responsible for correctness.
    /// </summary>
    [Parameter]
    public string? RobotsDirective { get; set; }

    /// <summary>
    /// Logical stylesheet keys (per <see cref="PageStylesheetSets"/>)
    /// that this page depends on. Each key is resolved through the component's
    /// asset collection and emitted as the matching
    /// <c>&lt;link rel="stylesheet" ... /&gt;</c> tags.
    /// </summary>
    [Parameter]
    public IReadOnlyList<string>? Stylesheets { get; set; }

    /// <summary>
    /// Absolute URL of the immediately-previous paginated sibling of this page. When set, emits
    /// <c>&lt;link rel="prev" href="..."&gt;</c> in <c>&lt;head&gt;</c>. Leave null on the first page of a paginated series.
    /// </summary>
    [Parameter]
    public string? PrevPageUrl { get; set; }

    /// <summary>
    /// Absolute URL of the immediately-next paginated sibling. Emits <c>&lt;link rel="next" href="..."&gt;</c>
    /// alongside <see cref="PrevPageUrl"/>. Leave null on the last page.
    /// </summary>
    [Parameter]
    public string? NextPageUrl { get; set; }

    /// <summary>Whether to emit the English / German / x-default <c>hreflang</c> alternate links.</summary>
    [Parameter]
    public bool EmitHreflang { get; set; } = true;

    /// <summary>
    /// Case-insensitive check, so a title of "garrelor blog" is kept as it is instead of becoming
    /// "garrelor blog — GarreLor".
    /// </summary>
    private string FullTitle
        => Title.Contains("GarreLor", StringComparison.OrdinalIgnoreCase)
            ? Title
            : $"{Title} — GarreLor";

    private string ResolvedImageUrl
        => !string.IsNullOrEmpty(ImageUrl)
            ? ShareUrls.ResolveCoverImageUrl(ImageUrl)
            : ShareUrls.DefaultOgImageUrl;

    private string ResolvedImageAlt
    {
        get
        {
            if (!string.IsNullOrEmpty(ImageAlt))
            {
                return ImageAlt;
            }

            // The localized caption takes Title and ArticleAuthor as format arguments, so it is
            // used only on articles where both are present; otherwise the full title serves as alt
            // text.
            if (Type == "article" && !string.IsNullOrEmpty(ArticleAuthor) && !string.IsNullOrEmpty(Title))
            {
                return L["Component_OgImageAlt", Title, ArticleAuthor];
            }

            return FullTitle;
        }
    }

    /// <summary>
    /// The page's own canonical URL. A <c>?culture=de-DE</c> request canonicalises to the
    /// German alternate URL rather than the English page.
    /// </summary>
    private string CanonicalUrl =>
        IsGermanCultureVariantRequest ? LocaleUrl("de-DE") : PageUrl;

    /// <summary>
    /// Parsed by hand from the current navigation URI, so this reflects the address actually
    /// requested, not PageUrl.
    /// </summary>
    private bool IsGermanCultureVariantRequest
    {
        get
        {
            var query = new Uri(Nav.Uri).Query;
            if (string.IsNullOrEmpty(query))
            {
                return false;
            }

            foreach (var pair in query.TrimStart('?').Split('&'))
            {
                var eq = pair.IndexOf('=');
                // Pairs with no '=' or an empty key, such as "&&" or "=x", are skipped.
                if (eq <= 0)
                {
                    continue;
                }

                var key = Uri.UnescapeDataString(pair[..eq]);
                if (!string.Equals(key, "culture", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var value = Uri.UnescapeDataString(pair[(eq + 1)..]);
                // The first culture key decides: "?culture=fr-FR&culture=de-DE" returns false
                // because the loop returns on the first match.
                return string.Equals(value, "de-DE", StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }
    }

    private string LocaleUrl(string culture) => LocaleAlternateUrls.ForCulture(PageUrl, culture);

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        RenderFragment titleContent = title => title.AddContent(2, FullTitle);
        RenderFragment headContent = BuildHeadContent;

        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", titleContent);
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n");
        __builder.OpenComponent<HeadContent>(4);
        __builder.AddAttribute(5, "ChildContent", headContent);
        __builder.CloseComponent();
    }

    private void BuildHeadContent(RenderTreeBuilder head)
    {
        // Each stylesheet key is resolved through Assets, the component's asset collection, and
        // the built link markup is inserted as raw HTML.
        head.AddContent(6, new MarkupString(PageStylesheetSets.BuildLinkMarkup(Stylesheets, key => Assets[key])));
        head.AddMarkupContent(7, "\r\n\r\n    ");

        head.OpenElement(8, "meta");
        head.AddAttribute(9, "name", "description");
        head.AddAttribute(10, "content", Description);
        head.CloseElement();
        head.AddMarkupContent(11, "\r\n    ");
        head.OpenElement(12, "link");
        head.AddAttribute(13, "rel", "canonical");
        // For a ?culture=de-DE request this is the German alternate, so the canonical link and
        // og:url name the German page, not the English PageUrl.
        head.AddAttribute(14, "href", CanonicalUrl);
        head.CloseElement();

        if (!string.IsNullOrEmpty(RobotsDirective))
        {
            head.OpenElement(15, "meta");
            head.AddAttribute(16, "name", "robots");
            head.AddAttribute(17, "content", RobotsDirective);
            head.CloseElement();
        }

        // These tags are built as raw markup, so each URL is HTML-encoded here by hand; the
        // attributes written with AddAttribute are encoded by Blazor. The en and x-default entries
        // both point at PageUrl.
        head.AddContent(18, new MarkupString(EmitHreflang
            ? $"<link rel=\"alternate\" hreflang=\"en\" href=\"{WebUtility.HtmlEncode(PageUrl)}\" />\r\n<link rel=\"alternate\" hreflang=\"de\" href=\"{WebUtility.HtmlEncode(LocaleUrl("de-DE"))}\" />\r\n<link rel=\"alternate\" hreflang=\"x-default\" href=\"{WebUtility.HtmlEncode(PageUrl)}\" />"
            : string.Empty));

        if (!string.IsNullOrEmpty(PrevPageUrl))
        {
            head.OpenElement(19, "link");
            head.AddAttribute(20, "rel", "prev");
            head.AddAttribute(21, "href", PrevPageUrl);
            head.CloseElement();
        }

        if (!string.IsNullOrEmpty(NextPageUrl))
        {
            head.OpenElement(22, "link");
            head.AddAttribute(23, "rel", "next");
            head.AddAttribute(24, "href", NextPageUrl);
            head.CloseElement();
        }

        // Constant markup, so nothing here depends on parameters.
        head.AddMarkupContent(25, "<meta property=\"og:site_name\" content=\"GarreLor\">\r\n    ");
        head.OpenElement(26, "meta");
        head.AddAttribute(27, "property", "og:type");
        head.AddAttribute(28, "content", Type);
        head.CloseElement();
        head.AddMarkupContent(29, "\r\n    ");
        head.OpenElement(30, "meta");
        head.AddAttribute(31, "property", "og:title");
        head.AddAttribute(32, "content", FullTitle);
        head.CloseElement();
        head.AddMarkupContent(33, "\r\n    ");
        head.OpenElement(34, "meta");
        head.AddAttribute(35, "property", "og:description");
        head.AddAttribute(36, "content", Description);
        head.CloseElement();
        head.AddMarkupContent(37, "\r\n    ");
        head.OpenElement(38, "meta");
        head.AddAttribute(39, "property", "og:url");
        head.AddAttribute(40, "content", CanonicalUrl);
        head.CloseElement();
        head.AddMarkupContent(41, "\r\n    ");
        head.OpenElement(42, "meta");
        head.AddAttribute(43, "property", "og:image");
        head.AddAttribute(44, "content", ResolvedImageUrl);
        head.CloseElement();
        head.AddMarkupContent(45, "\r\n    ");
        head.OpenElement(46, "meta");
        head.AddAttribute(47, "property", "og:image:alt");
        head.AddAttribute(48, "content", ResolvedImageAlt);
        head.CloseElement();
        head.AddMarkupContent(49, "\r\n    ");
        head.OpenElement(50, "meta");
        head.AddAttribute(51, "property", "og:locale");
        head.AddAttribute(52, "content", Locale);
        head.CloseElement();
        head.AddMarkupContent(53, "\r\n    ");
        head.OpenElement(54, "meta");
        head.AddAttribute(55, "property", "og:locale:alternate");
        // Any locale other than en_US, not only de_DE, gets en_US as its alternate, so a caller
        // passing "en_GB" ends up with en_US as the alternate.
        head.AddAttribute(56, "content", Locale == "en_US" ? "de_DE" : "en_US");
        head.CloseElement();

        head.AddMarkupContent(57, "\r\n\r\n    <meta name=\"twitter:card\" content=\"summary_large_image\">\r\n    <meta name=\"twitter:site\" content=\"@GarreLor\">\r\n    ");
        head.OpenElement(58, "meta");
        head.AddAttribute(59, "name", "twitter:title");
        head.AddAttribute(60, "content", FullTitle);
        head.CloseElement();
        head.AddMarkupContent(61, "\r\n    ");
        head.OpenElement(62, "meta");
        head.AddAttribute(63, "name", "twitter:description");
        head.AddAttribute(64, "content", Description);
        head.CloseElement();
        head.AddMarkupContent(65, "\r\n    ");
        head.OpenElement(66, "meta");
        head.AddAttribute(67, "name", "twitter:image");
        head.AddAttribute(68, "content", ResolvedImageUrl);
        head.CloseElement();
        head.AddMarkupContent(69, "\r\n    ");
        head.OpenElement(70, "meta");
        head.AddAttribute(71, "name", "twitter:image:alt");
        head.AddAttribute(72, "content", ResolvedImageAlt);
        head.CloseElement();

        // Ordinal, case-sensitive match: a Type of "Article" emits none of the article tags and
        // does not get the localized image alt.
        if (Type == "article")
        {
            if (!string.IsNullOrEmpty(ArticleAuthor))
            {
                head.OpenElement(73, "meta");
                head.AddAttribute(74, "property", "article:author");
                head.AddAttribute(75, "content", ArticleAuthor);
                head.CloseElement();
            }

            if (ArticlePublishedTime.HasValue)
            {
                head.OpenElement(76, "meta");
                head.AddAttribute(77, "property", "article:published_time");
                // A DateTime with Kind Unspecified is treated as local time by ToUniversalTime, so
                // callers should pass UTC or Local values. The "o" format writes a trailing Z, for
                // example 2024-01-05T10:00:00.0000000Z.
                head.AddAttribute(78, "content", ArticlePublishedTime.Value.ToUniversalTime().ToString("o"));
                head.CloseElement();
            }

            if (!string.IsNullOrEmpty(ArticleSection))
            {
                head.OpenElement(79, "meta");
                head.AddAttribute(80, "property", "article:section");
                head.AddAttribute(81, "content", ArticleSection);
                head.CloseElement();
            }
        }

        if (!string.IsNullOrEmpty(JsonLdDocument))
        {
            // Spliced in as raw markup; the caller must supply well-formed JSON, and the less-than
            // escape keeps a "</script>" inside a string from closing the element.
            head.AddContent(82, new MarkupString("<script type=\"application/ld+json\">" + EscapeForScriptElement(JsonLdDocument) + "</script>"));
        }

        // Added last, so any child markup lands after every generated tag in the head.
        head.AddContent(83, ChildContent);
    }

    /// <summary>
    /// No null guard, unlike JsonLd; the only call site checks JsonLdDocument for null or empty
    /// first.
    /// </summary>
    private static string EscapeForScriptElement(string json) =>
        json.Replace("<", "\\u003c", StringComparison.Ordinal);
}
