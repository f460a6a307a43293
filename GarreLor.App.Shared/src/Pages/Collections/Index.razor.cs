/*
 * Renders the collections listing page by building the render tree by hand: Open Graph metadata, a
 * hero, then a grid of linked cards, a loading skeleton, or nothing at all. OnParametersSetAsync
 * loads the list once through the API client and then clears _loading. The render branches and the
 * robots directive both read those two fields. Card titles and story-count labels come from
 * localized strings, and a culture check picks which title field each card shows.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Collections;

/// <summary>
/// Browseable collections hub. Lists <see cref="CollectionSummaryDto" /> rows; clicking a card opens
/// <c>/collections/{slug}</c>. Empty state fires <c>noindex,follow</c> so search engines do not surface a placeholder
/// page until at least one collection is available.
/// </summary>
[Route("/collections")]
public class Index : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to each element this component emits, including the
    /// hand-written placeholder markup, so that scoped CSS selectors still match.
    /// </summary>
    private const string ScopeAttribute = "b-stqfem5mja";

    /// <summary>
    /// Starts empty rather than null, so Count checks in rendering are valid before the fetch
    /// finishes.
    /// </summary>
    private IReadOnlyList<CollectionSummaryDto> _collections = [];
    private bool _loading = true;
    /// <summary>
    /// OnParametersSetAsync can run again on later parameter sets, so this flag limits the page to
    /// one fetch.
    /// </summary>
    private bool _hasFetched;

    [Inject] private IStringLocalizer<CollectionsResource> L { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private ICultureService CultureService { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Returns null while loading or when any collection exists. Only a finished load that returned
    /// zero rows yields "noindex,follow".
    /// </summary>
    private string? RobotsDirective => _loading || _collections.Count > 0 ? null : "noindex,follow";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        string pageTitle = L["Collections_Index_PageTitle"];
        string metaDescription = L["Collections_Index_MetaDescription"];

        // Sequence numbers are fixed literals so the renderer can match frames between renders.
        // Renumbering them changes how diffs line up.
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", pageTitle);
        builder.AddComponentParameter(2, "Description", metaDescription);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/collections"));
        builder.AddComponentParameter(4, "RobotsDirective", RobotsDirective);
        builder.AddComponentParameter(5, "Type", "website");
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "collections-page");
        builder.AddAttribute(9, "data-testid", "collections-page");
        builder.AddAttribute(10, ScopeAttribute);

        builder.OpenComponent<PageHero>(11);
        builder.AddComponentParameter(12, "Title", pageTitle);
        builder.AddComponentParameter(13, "Description", metaDescription);
        builder.CloseComponent();

        // Loaded rows take priority over the loading state. A finished load with an empty list
        // renders only the hero, with no grid or skeleton.
        if (_collections.Count > 0)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "collections-page__grid");
            builder.AddAttribute(16, "data-testid", "collections-grid");
            builder.AddAttribute(17, ScopeAttribute);

            foreach (var collection in _collections)
            {
                var title = DisplayTitle(collection);

                builder.OpenElement(18, "a");
                builder.AddAttribute(19, "class", "collection-card");
                // The slug is appended as is, so the card links straight to that collection's
                // detail route.
                builder.AddAttribute(20, "href", "/collections/" + collection.Slug);
                builder.AddAttribute(21, "data-testid", "collection-card");
                builder.AddAttribute(22, ScopeAttribute);

                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "collection-card__cover-wrap");
                builder.AddAttribute(25, ScopeAttribute);
                // A missing or empty cover URL falls through to the decorative placeholder span
                // instead of an img.
                if (!string.IsNullOrEmpty(collection.CoverImageDisplayUrl))
                {
                    builder.OpenElement(26, "img");
                    builder.AddAttribute(27, "class", "collection-card__cover");
                    builder.AddAttribute(28, "src", collection.CoverImageDisplayUrl);
                    builder.AddAttribute(29, "alt", string.Format(L["Collections_CoverAlt"], title));
                    builder.AddAttribute(30, "loading", "lazy");
                    builder.AddAttribute(31, ScopeAttribute);
                    builder.CloseElement();
                }
                else
                {
                    // Raw markup bypasses AddAttribute, so the scope attribute has to be
                    // concatenated into the string by hand.
                    builder.AddMarkupContent(32,
                        "<span class=\"collection-card__cover collection-card__cover--placeholder\" aria-hidden=\"true\" " +
                        ScopeAttribute + "></span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(33, "\r\n                    ");

                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "collection-card__body");
                builder.AddAttribute(36, ScopeAttribute);

                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "collection-card__title");
                builder.AddAttribute(39, ScopeAttribute);
                builder.AddContent(40, title);
                builder.CloseElement();
                builder.AddMarkupContent(41, "\r\n                        ");

                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "collection-card__count");
                builder.AddAttribute(44, ScopeAttribute);
                builder.AddContent(45, StoryCountLabel(collection.VisibleStoryCount));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else if (_loading)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "collections-page__grid");
            builder.AddAttribute(48, "data-testid", "collections-grid-loading");
            builder.AddAttribute(49, "aria-hidden", "true");
            builder.AddAttribute(50, ScopeAttribute);
            // Shows three 280px block skeletons, hidden from assistive technology, until the fetch
            // completes.
            builder.OpenComponent<LoadingSkeleton>(51);
            builder.AddComponentParameter(52, "Variant", "block");
            builder.AddComponentParameter(53, "Count", 3);
            builder.AddComponentParameter(54, "Height", "280px");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        if (_hasFetched)
            return;

        // The flag is set before the await, so a parameter set during the pending call does not
        // start a second fetch. If the call throws, _loading stays true.
        _hasFetched = true;
        _collections = await ApiClient.GetCollectionsAsync();
        _loading = false;
    }

    /// <summary>
    /// Case-insensitive prefix match, so "en", "EN" and "en-GB" all count as English.
    /// </summary>
    private bool IsEnglish => CultureService.CurrentCulture.StartsWith("en", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// English cultures always get Title. Other cultures get TitleDe unless it is null or
    /// whitespace. For example, culture "de-DE" with TitleDe "  " still shows Title.
    /// </summary>
    private string DisplayTitle(CollectionSummaryDto collection) =>
        IsEnglish || string.IsNullOrWhiteSpace(collection.TitleDe) ? collection.Title : collection.TitleDe!;

    /// <summary>
    /// A count of exactly 1 uses the singular string unformatted. Any other value, including 0, is
    /// passed to string.Format with the plural template.
    /// </summary>
    private string StoryCountLabel(int count) => count == 1
        ? L["Collections_Card_StoryCount_One"]
        : string.Format(L["Collections_Card_StoryCount"], count);
}
