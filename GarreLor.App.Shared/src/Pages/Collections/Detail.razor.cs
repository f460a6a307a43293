/*
 * Renders the public page for one collection, looked up by the route slug, in one of three states.
 * While the API call is pending it shows a skeleton. If the lookup fails it shows a not-found
 * block with a link back to the index. Otherwise it shows the header with breadcrumb, title and
 * intro paragraphs, followed by a grid of story cards. OnParametersSetAsync fetches the collection
 * whenever Slug changes and stores it in _collection, which every render reads. The OpenGraph
 * block is always emitted and uses localized fallback text until a collection is loaded. Title and
 * intro prefer the German fields for any culture not starting with "en", provided those fields are
 * non-blank.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Collections;

/// <summary>
/// Public landing page for a single editorial collection. The crawler reads
/// SSR-rendered title, intro paragraphs and the story grid; the OpenGraph
/// block uses the cover image when one is attached.
/// </summary>
[Route("/collections/{Slug}")]
public class Detail : ComponentBase
{
    private const string ScopeAttribute = "b-s16jup6mwe";

    [Inject] private IStringLocalizer<CollectionsResource> L { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private ICultureService CultureService { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Bound from the {Slug} route segment; a new value on the same component instance triggers a
    /// fresh fetch in OnParametersSetAsync.
    /// </summary>
    [Parameter] public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// Starts true so the first render, before the fetch completes, shows the skeleton rather than
    /// the not-found block.
    /// </summary>
    private bool _loading = true;
    private CollectionDetailDto? _collection;
    /// <summary>
    /// Slug of the last fetch started; compared in OnParametersSetAsync so that setting parameters
    /// again with the same slug does not refetch.
    /// </summary>
    private string? _loadedSlug;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<OpenGraphTags>(0);
        // Before the collection arrives, and when it is not found, the meta title uses the
        // localized fallback.
        __builder.AddComponentParameter(1, "Title", _collection is not null ? DisplayTitle(_collection) : L["Collections_Detail_MetaTitleFallback"].Value);
        __builder.AddComponentParameter(2, "Description", MetaDescription);
        // The canonical URL is built from the route slug alone, so it is present even when the
        // collection failed to load.
        __builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/collections/" + Slug));
        __builder.AddComponentParameter(4, "ImageUrl", _collection?.CoverImageDisplayUrl);
        // The localized alt template receives the display title as its {0} argument; no alt text
        // is passed without a collection.
        __builder.AddComponentParameter(5, "ImageAlt", _collection is not null ? string.Format(L["Collections_CoverAlt"].Value, DisplayTitle(_collection)) : null);
        __builder.AddComponentParameter(6, "Type", "article");
        __builder.CloseComponent();

        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "collection-detail-page");
        __builder.AddAttribute(10, "data-testid", "collection-detail-page");
        __builder.AddAttribute(11, ScopeAttribute);

        // The order of checks matters: _collection is null both while loading and after a failed
        // lookup, so _loading must be tested first to tell the skeleton apart from the not-found
        // state.
        if (_loading)
        {
            __builder.OpenComponent<LoadingSkeleton>(12);
            __builder.AddComponentParameter(13, "Variant", "text");
            __builder.AddComponentParameter(14, "Count", 4);
            __builder.CloseComponent();
        }
        else if (_collection is null)
        {
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "data-testid", "collection-detail-notfound");
            __builder.AddAttribute(17, ScopeAttribute);
            __builder.OpenComponent<EmptyState>(18);
            __builder.AddComponentParameter(19, "Title", L["Collections_Detail_NotFound_Title"].Value);
            __builder.AddComponentParameter(20, "Description", L["Collections_Detail_NotFound_Body"].Value);
            // The call-to-action link back to the index is passed as a RenderFragment parameter
            // and writes through its own actionBuilder, not __builder.
            __builder.AddComponentParameter(21, "Action", (RenderFragment)(actionBuilder =>
            {
                actionBuilder.OpenElement(22, "a");
                actionBuilder.AddAttribute(23, "class", "os-btn os-btn-primary");
                actionBuilder.AddAttribute(24, "href", "/collections");
                actionBuilder.AddAttribute(25, ScopeAttribute);
                actionBuilder.AddContent(26, L["Collections_Detail_NotFound_Cta"].Value);
                actionBuilder.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(27, "header");
            __builder.AddAttribute(28, "class", "collection-detail-page__header os-page__section");
            __builder.AddAttribute(29, ScopeAttribute);

            __builder.OpenElement(30, "nav");
            __builder.AddAttribute(31, "class", "collection-detail-page__breadcrumb");
            __builder.AddAttribute(32, "aria-label", "Breadcrumb");
            __builder.AddAttribute(33, ScopeAttribute);
            __builder.OpenElement(34, "a");
            __builder.AddAttribute(35, "href", "/collections");
            __builder.AddAttribute(36, "data-testid", "collection-detail-back");
            __builder.AddAttribute(37, ScopeAttribute);
            __builder.AddContent(38, L["Collections_Detail_Breadcrumb_Index"].Value);
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(40, "h1");
            __builder.AddAttribute(41, "class", "collection-detail-page__title");
            __builder.AddAttribute(42, "data-testid", "collection-detail-title");
            __builder.AddAttribute(43, ScopeAttribute);
            __builder.AddContent(44, DisplayTitle(_collection));
            __builder.CloseElement();

            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "collection-detail-page__intro os-prose");
            __builder.AddAttribute(48, "data-testid", "collection-detail-intro");
            __builder.AddAttribute(49, ScopeAttribute);
            // Intro text is split on blank lines and each non-empty piece becomes its own
            // paragraph element.
            foreach (var paragraph in IntroParagraphs(DisplayIntro(_collection)))
            {
                __builder.OpenElement(50, "p");
                __builder.AddAttribute(51, ScopeAttribute);
                __builder.AddContent(52, paragraph);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.CloseElement();

            // With no stories the grid container is omitted entirely, leaving only the header.
            if (_collection.Stories.Count > 0)
            {
                __builder.OpenElement(53, "div");
                __builder.AddAttribute(54, "class", "collection-detail-page__grid");
                __builder.AddAttribute(55, "data-testid", "collection-detail-grid");
                __builder.AddAttribute(56, ScopeAttribute);
                foreach (var story in _collection.Stories)
                {
                    // Each story DTO is mapped field by field to StoryCard parameters, so a new
                    // card field needs its own line here.
                    __builder.OpenComponent<StoryCard>(57);
                    __builder.AddComponentParameter(58, "Id", story.Id);
                    __builder.AddComponentParameter(59, "Slug", story.Slug);
                    __builder.AddComponentParameter(60, "Title", story.Title);
                    __builder.AddComponentParameter(61, "AuthorName", story.AuthorName);
                    __builder.AddComponentParameter(62, "AuthorSlug", story.AuthorSlug);
                    __builder.AddComponentParameter(63, "CoverUrl", story.CoverUrl);
                    __builder.AddComponentParameter(64, "Rating", story.Rating);
                    __builder.AddComponentParameter(65, "ReviewCount", story.ReviewCount);
                    __builder.AddComponentParameter(66, "ChapterCount", story.ChapterCount);
                    __builder.AddComponentParameter(67, "IsSerialized", story.IsSerialized);
                    __builder.AddComponentParameter(68, "IsAiGenerated", story.IsAiGenerated);
                    __builder.AddComponentParameter(69, "Category", story.Category);
                    __builder.AddComponentParameter(70, "HasAudio", story.HasAudio);
                    __builder.AddComponentParameter(71, "MinAge", story.MinAge);
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Skips the fetch when parameters are set again with an unchanged slug, as on a parent
        // re-render. Navigating from one collection slug to another on the same instance fails
        // this check and reloads.
        if (_loadedSlug == Slug)
        {
            return;
        }

        // The slug is recorded before the await, so a parameter update with the same slug that
        // arrives while the request is pending does not start a second fetch.
        _loadedSlug = Slug;
        // Resetting the flag matters on slug changes: the previous collection stays in _collection
        // during the await, and the flag makes renders show the skeleton instead of that stale
        // content.
        _loading = true;
        _collection = await ApiClient.GetCollectionBySlugAsync(Slug);
        _loading = false;

        if (_collection is null)
        {
            // Trigger the router's NotFoundPage fallback so crawlers see a
            // 404 status without a self-redirect loop.
            Navigation.NotFound();
        }
    }

    /// <summary>
    /// Case-insensitive prefix test on the culture name: "en-US" and "EN" count as English, "de-DE"
    /// does not.
    /// </summary>
    private bool IsEnglish => CultureService.CurrentCulture.StartsWith("en", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Any non-English culture prefers TitleDe. A null, empty or whitespace TitleDe falls back to
    /// Title, so a collection without a German title still shows one.
    /// </summary>
    private string DisplayTitle(CollectionDetailDto collection)
    {
        if (IsEnglish || string.IsNullOrWhiteSpace(collection.TitleDe))
        {
            return collection.Title;
        }
        return collection.TitleDe;
    }

    /// <summary>
    /// Applies the same rule as DisplayTitle to the intro; the result feeds both the visible
    /// paragraphs and the meta description.
    /// </summary>
    private string DisplayIntro(CollectionDetailDto collection)
    {
        if (IsEnglish || string.IsNullOrWhiteSpace(collection.IntroDe))
        {
            return collection.Intro;
        }
        return collection.IntroDe;
    }

    /// <summary>
    /// Splits on CRLF or LF blank lines, trims each piece and drops empty ones. For example,
    /// "A\n\nB\n\n\n\nC" splits into "A", "B", "", "C" and yields "A", "B", "C". Single line breaks
    /// stay inside a paragraph.
    /// </summary>
    private static IEnumerable<string> IntroParagraphs(string intro) =>
        intro.Split(new[] { "\r\n\r\n", "\n\n" }, StringSplitOptions.None)
            .Select(p => p.Trim())
            .Where(p => p.Length > 0);

    /// <summary>
    /// Falls back to the localized text both when no collection is loaded and when the truncated
    /// intro comes back empty.
    /// </summary>
    private string MetaDescription
    {
        get
        {
            if (_collection is null)
            {
                return L["Collections_Detail_MetaDescriptionFallback"];
            }
            var intro = TruncateForMeta(DisplayIntro(_collection), 150);
            return intro.Length > 0 ? intro : L["Collections_Detail_MetaDescriptionFallback"];
        }
    }

    /// <summary>
    /// Blank input returns empty so MetaDescription can substitute its fallback.
    /// </summary>
    private static string TruncateForMeta(string input, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return string.Empty;
        }
        var text = input.Trim();
        if (text.Length <= maxLength)
        {
            return text;
        }
        // Worked example with maxLength 150: if the last space in the 150-character slice is at
        // index 140, beyond the halfway mark of 75, the text is cut there at a word boundary. If
        // the last space is at 40, cutting there would drop too much, so the full slice is kept
        // even though it ends mid-word.
        var slice = text[..maxLength];
        var lastSpace = slice.LastIndexOf(' ');
        var trimmed = lastSpace > maxLength / 2 ? slice[..lastSpace] : slice;
        // Trailing commas, periods, semicolons and colons are stripped so they do not sit directly
        // before the ellipsis; the result can be maxLength + 1 characters long.
        return trimmed.TrimEnd(',', '.', ';', ':') + "…";
    }
}
