/*
 * Renders the public FAQ page: Open Graph and JSON-LD metadata, a hero with a back link, an intro
 * paragraph, and then a loading skeleton, an empty state or the FAQ categories. OnInitializedAsync
 * fetches the category tree from the API client and clears _loading. Blazor renders once before
 * that await completes and again after it, so the first render shows the skeleton and builds the
 * metadata from an empty list. Each category becomes a section whose questions are collapsible
 * details elements, with the answer HTML inserted as markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;


namespace GarreLor.App.Shared.Pages.Help;

/// <summary>
/// Self-service FAQ — a public page listing FAQ categories with their
/// questions and answers.
/// </summary>
[Route("/help/faq")]
public class Faq : ComponentBase
{
    /// <summary>
    /// Attribute name added with no value to each element this component renders, in the b-prefixed
    /// form that Blazor CSS isolation uses for scoped styles.
    /// </summary>
    private const string Scope = "b-st1tnbpkof";

    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IStringLocalizer<HelpResource> H { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

    /// <summary>
    /// Starts as an empty array rather than null. Both the JSON-LD builder and the Count check can
    /// then read it during the render that happens before the fetch finishes.
    /// </summary>
    private IReadOnlyList<FaqCategoryDto> _tree = Array.Empty<FaqCategoryDto>();
    /// <summary>
    /// True until OnInitializedAsync has assigned the tree. The skeleton is chosen ahead of the
    /// empty check, so an empty tree does not show the empty state while loading.
    /// </summary>
    private bool _loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", H["Help_Faq_Title"].Value);
        builder.AddComponentParameter(2, "Description", H["Help_Faq_Intro_Before"].Value);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/help/faq"));
        // Rebuilt on every render from the current _tree. Before loading finishes, the document is
        // built from the empty array, and it is rebuilt from the fetched categories afterwards.
        builder.AddComponentParameter(4, "JsonLdDocument", SchemaOrgBuilder.BuildFaqDocument(_tree, ShareUrls));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "faq-page faq-page--v2");
        builder.AddAttribute(8, "data-testid", "help-faq-page");
        builder.AddAttribute(9, Scope);

        RenderFragment breadcrumb = crumb =>
        {
            crumb.OpenElement(13, "a");
            crumb.AddAttribute(14, "class", "page-hero__back");
            crumb.AddAttribute(15, "href", "/help");
            crumb.AddAttribute(16, "data-testid", "help-faq-back");
            crumb.AddAttribute(17, Scope);
            crumb.AddMarkupContent(18, "← ");
            crumb.AddContent(19, H["Help_Breadcrumb_Help"].Value);
            crumb.CloseElement();
        };
        builder.OpenComponent<PageHero>(10);
        builder.AddComponentParameter(11, "Title", H["Help_Faq_Title"].Value);
        builder.AddAttribute(12, "Breadcrumb", breadcrumb);
        builder.CloseComponent();

        builder.OpenElement(21, "p");
        builder.AddAttribute(22, "class", "faq-page__intro");
        builder.AddAttribute(23, Scope);
        builder.AddContent(24, H["Help_Faq_Intro_Before"].Value);
        builder.OpenElement(25, "a");
        builder.AddAttribute(26, "href", "/help");
        builder.AddAttribute(27, Scope);
        builder.AddContent(28, H["Help_Faq_Intro_HelpCenterLink"].Value);
        builder.CloseElement();
        builder.AddContent(29, H["Help_Faq_Intro_Or"].Value);
        builder.OpenElement(30, "a");
        builder.AddAttribute(31, "href", "/help/contact");
        builder.AddAttribute(32, Scope);
        builder.AddContent(33, H["Help_Faq_Intro_OpenTicketLink"].Value);
        builder.CloseElement();
        builder.AddContent(34, H["Help_Faq_Intro_After"].Value);
        builder.CloseElement();

        // With _loading true, the page shows three card-style skeleton placeholders. Otherwise a
        // zero-count tree gives the empty state, and anything else gives the category list.
        if (_loading)
        {
            builder.OpenComponent<LoadingSkeleton>(35);
            builder.AddComponentParameter(36, "Variant", "card");
            builder.AddComponentParameter(37, "Count", 3);
            builder.CloseComponent();
        }
        else if (_tree.Count == 0)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "data-testid", "help-faq-empty");
            builder.AddAttribute(40, Scope);
            builder.OpenComponent<EmptyState>(41);
            builder.AddComponentParameter(42, "Title", H["Help_Faq_Empty"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // The loop reuses the same sequence numbers for every category and question. The
            // renderer therefore diffs repeated sections by their position in the list.
            foreach (var category in _tree)
            {
                builder.OpenElement(43, "section");
                builder.AddAttribute(44, "class", "faq-page__category os-page__section");
                builder.AddAttribute(45, Scope);
                builder.OpenComponent<SectionHeader>(46);
                builder.AddComponentParameter(47, "Title", category.Name);
                builder.CloseComponent();

                // The description paragraph is left out when Description is null, empty or
                // whitespace, so no empty paragraph is rendered.
                if (!string.IsNullOrWhiteSpace(category.Description))
                {
                    builder.OpenElement(48, "p");
                    builder.AddAttribute(49, "class", "faq-page__category-desc");
                    builder.AddAttribute(50, Scope);
                    builder.AddContent(51, category.Description);
                    builder.CloseElement();
                }

                builder.OpenElement(52, "ul");
                builder.AddAttribute(53, "class", "faq-page__list");
                builder.AddAttribute(54, Scope);
                foreach (var faq in category.Faqs)
                {
                    builder.OpenElement(55, "li");
                    builder.AddAttribute(56, "class", "faq-page__item os-card");
                    builder.AddAttribute(57, Scope);
                    // Each answer is placed in a details element under a summary holding the
                    // question, so the browser collapses and expands it without any component
                    // state.
                    builder.OpenElement(58, "details");
                    builder.AddAttribute(59, Scope);
                    builder.OpenElement(60, "summary");
                    builder.AddAttribute(61, Scope);
                    builder.AddContent(62, faq.Question);
                    builder.CloseElement();
                    builder.OpenElement(64, "div");
                    builder.AddAttribute(65, "class", "faq-page__answer os-prose");
                    builder.AddAttribute(66, Scope);
                    // Wrapping AnswerHtml in MarkupString makes the renderer insert the string as
                    // HTML rather than as encoded text.
                    builder.AddContent(67, new MarkupString(faq.AnswerHtml));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Fetched once per component initialization. The result replaces _tree directly, and
        // clearing _loading afterwards lets the second render show either the list or the empty
        // state.
        var response = await ApiClient.GetFaqTreeAsync();
        _tree = response;
        _loading = false;
    }
}
