/*
 * Renders the editorial standards page: Open Graph tags, a hero with a back link to /about, and a
 * content area showing a loading line, a not-found section or the fetched document body.
 * OnParametersSetAsync fetches the "editorial-standards" legal document and stores it in _doc.
 * BuildRenderTree chooses among the three content states using only _loading and _doc.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Legal;

namespace GarreLor.App.Shared.Pages.AboutPages;

[Route("/about/editorial-standards")]
public class EditorialStandards : ComponentBase
{
    [Inject] private IStringLocalizer<EditorialStandardsResource> L { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Null both before the fetch returns and when the API returns no document; BuildRenderTree
    /// tells these two cases apart only through _loading.
    /// </summary>
    private LegalDocumentPublicDto? _doc;
    private bool _loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until a document arrives, or when none exists, the localized meta title is used, and the
        // same value feeds both the Open Graph tags and the hero heading.
        var title = _doc?.Title ?? L["EditorialStandards_MetaTitle"].Value;

        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Description", L["EditorialStandards_MetaDescription"].Value);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/about/editorial-standards"));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "os-page");
        builder.AddAttribute(6, "data-testid", "editorial-standards-page");

        builder.OpenComponent<PageHero>(7);
        builder.AddComponentParameter(8, "Title", title);
        // The breadcrumb fragment gets its own builder, so its sequence numbers start again at 0
        // without clashing with the outer ones.
        builder.AddAttribute(9, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(0, "a");
            crumb.AddAttribute(1, "class", "page-hero__back");
            crumb.AddAttribute(2, "href", "/about");
            crumb.AddAttribute(3, "data-testid", "editorial-standards-back");
            crumb.AddMarkupContent(4, "← ");
            crumb.AddContent(5, L["EditorialStandards_BackToAbout"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "os-page__content");
        if (_loading)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "data-testid", "editorial-standards-loading");
            builder.AddContent(14, L["EditorialStandards_Loading"].Value);
            builder.CloseElement();
        }
        else if (_doc is null)
        {
            builder.OpenElement(15, "section");
            builder.AddAttribute(16, "class", "os-page__section");
            builder.AddAttribute(17, "data-testid", "editorial-standards-not-found");
            builder.OpenElement(18, "h2");
            builder.AddAttribute(19, "class", "os-page__section-heading");
            builder.AddContent(20, L["EditorialStandards_NotFound_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "os-page__body-text");
            builder.AddContent(23, L["EditorialStandards_NotFound_Body"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "article");
            builder.AddAttribute(25, "class", "os-page__section");
            builder.AddAttribute(26, "data-testid", "editorial-standards-body");
            // Wrapping BodyHtml in MarkupString inserts it as raw HTML instead of encoded text, so
            // its tags render as markup.
            builder.AddContent(27, (MarkupString)_doc.BodyHtml);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Blazor renders after the first await that does not complete at once, so resetting the
        // flag here shows the loading line during every fetch, including ones started by later
        // parameter changes.
        _loading = true;
        var response = await ApiClient.GetLegalDocumentAsync("editorial-standards");
        _doc = response;
        _loading = false;
    }
}
