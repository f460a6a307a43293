/*
 * Renders the speaker-facing About page, but only when the form factor reports "Web".
 * OnInitialized records that check and, on any other host, issues a replacing navigation to
 * /about, after which BuildRenderTree emits nothing. On the web host it emits OpenGraphTags
 * metadata with a JSON-LD document, then a PageHero with breadcrumb and image fragments, then five
 * headed sections. AddSection builds each section, and the section bodies are filled by
 * AddParagraph and AddLinkedParagraph. All visible text is looked up by resource key, and each
 * hand-built element carries the scoped stylesheet attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.AboutPages;

/// <summary>
/// Flat child page under <c>/about</c> for speaker-facing content.
/// Web-only: other hosts redirect back to <c>/about</c> on initialise.
/// </summary>
[Route("/about/for-speakers")]
public class ForSpeakers : ComponentBase
{
    private const string PagePath = "/about/for-speakers";
    private const string HeroImage = "_content/GarreLor.App.Shared/images/about/for-speakers.svg";

    // Scoped CSS attribute of this page's stylesheet.
    private const string ScopeAttribute = "b-eicayc9q72";

    /// <summary>
    /// Set in OnInitialized and read by BuildRenderTree, which renders nothing while it is false.
    /// </summary>
    private bool _isWebHost;

    [Inject] private IFormFactor FormFactor { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private IStringLocalizer<ForSpeakersResource> L { get; set; } = null!;

    protected override void OnInitialized()
    {
        _isWebHost = FormFactor.GetFormFactor() == "Web";

        if (!_isWebHost)
        {
            // replace: true swaps the history entry, so going back does not return to this page
            // only to be redirected again.
            Navigation.NavigateTo("/about", forceLoad: false, replace: true);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_isWebHost)
        {
            // On a non-web host the tree stays empty while the redirect to /about takes effect.
            return;
        }

        // These values are read once and shared by the metadata and the visible hero, so both show
        // the same text.
        var title = L["ForSpeakers_Title"].Value;
        var subtitle = L["ForSpeakers_Subtitle"].Value;
        var heroAlt = L["ForSpeakers_HeroAlt"].Value;

        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", L["ForSpeakers_MetaTitle"].Value);
        builder.AddComponentParameter(2, "Description", L["ForSpeakers_MetaDescription"].Value);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
        builder.AddComponentParameter(4, "ImageUrl", HeroImage);
        builder.AddComponentParameter(5, "ImageAlt", heroAlt);
        builder.AddComponentParameter(6, "JsonLdDocument",
            SchemaOrgBuilder.BuildAboutDocument(ShareUrls, PagePath, title, subtitle, HeroImage, "About", "/about"));
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "os-page");
        builder.AddAttribute(9, "data-testid", "for-speakers-page");
        // Markup built in C# gets the scoped attribute only where it is added by hand; an element
        // without it is not matched by the page's scoped rules.
        builder.AddAttribute(10, ScopeAttribute);

        builder.OpenComponent<PageHero>(11);
        builder.AddComponentParameter(12, "Title", title);
        builder.AddComponentParameter(13, "Description", subtitle);
        // Each RenderFragment lambda gets its own builder, so its sequence numbers start again at
        // 0.
        builder.AddAttribute(14, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(0, "a");
            crumb.AddAttribute(1, "class", "page-hero__back");
            crumb.AddAttribute(2, "href", "/about");
            crumb.AddAttribute(3, "data-testid", "for-speakers-back");
            crumb.AddAttribute(4, ScopeAttribute);
            // Inserted as raw markup rather than as encoded text content.
            crumb.AddMarkupContent(5, "← ");
            crumb.AddContent(6, L["ForSpeakers_BackToAbout"].Value);
            crumb.CloseElement();
        }));
        builder.AddAttribute(15, "Art", (RenderFragment)(art =>
        {
            art.OpenElement(0, "img");
            art.AddAttribute(1, "src", HeroImage);
            art.AddAttribute(2, "alt", heroAlt);
            art.AddAttribute(3, ScopeAttribute);
            art.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "os-page__content");
        builder.AddAttribute(18, ScopeAttribute);

        // Each section takes one outer sequence number from 19 to 23. Inside a body, the second
        // call starts at 10 so it cannot overlap the first, which uses at most 0 to 9.
        AddSection(builder, 19, "for-speakers-intro-heading-v2", "ForSpeakers_Intro_Heading", body =>
        {
            AddParagraph(body, 0, "ForSpeakers_Lead1");
            AddParagraph(body, 10, "ForSpeakers_Lead2");
        });

        AddSection(builder, 20, "for-speakers-offer-heading-v2", "ForSpeakers_Offer_Heading", body =>
        {
            AddParagraph(body, 0, "ForSpeakers_Offer_P1");
            AddParagraph(body, 10, "ForSpeakers_Offer_P2");
        });

        AddSection(builder, 21, "for-speakers-pay-heading-v2", "ForSpeakers_Pay_Heading", body =>
        {
            AddParagraph(body, 0, "ForSpeakers_Pay_P1");
            AddParagraph(body, 10, "ForSpeakers_Pay_P2");
        });

        AddSection(builder, 22, "for-speakers-start-heading-v2", "ForSpeakers_Start_Heading", body =>
        {
            AddParagraph(body, 0, "ForSpeakers_Start_P1");
            AddLinkedParagraph(body, 10, "ForSpeakers_Start_P2_Pre", "/help/contact",
                "ForSpeakers_Start_ContactLink", "ForSpeakers_Start_P2_Post");
        });

        AddSection(builder, 23, "for-speakers-terms-heading-v2", "ForSpeakers_Terms_Heading", body =>
        {
            AddLinkedParagraph(body, 0, "ForSpeakers_Terms_P1_Pre", "/legal/speaker-terms",
                "ForSpeakers_Terms_Link", "ForSpeakers_Terms_P1_Post");
        });

        // The first close ends the content div and the second ends the outer page div, matching
        // the order in which they were opened.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a section whose h2 names it through aria-labelledby, followed by the body fragment.
    /// headingId should therefore be unique on the page.
    /// </summary>
    private void AddSection(RenderTreeBuilder builder, int sequence, string headingId, string headingKey, RenderFragment body)
    {
        // The region gives the inner frames their own sequence space, so each call can reuse the
        // fixed numbers 0 to 9 without clashing with the other sections.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "aria-labelledby", headingId);
        builder.AddAttribute(3, ScopeAttribute);
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "id", headingId);
        builder.AddAttribute(6, "class", "os-page__section-heading");
        builder.AddAttribute(7, ScopeAttribute);
        builder.AddContent(8, L[headingKey].Value);
        builder.CloseElement();
        // The body fragment follows the heading, inside the same section element.
        builder.AddContent(9, body);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses the four sequence numbers from sequence to sequence + 3, so callers must space
    /// consecutive calls at least four apart.
    /// </summary>
    private void AddParagraph(RenderTreeBuilder builder, int sequence, string textKey)
    {
        builder.OpenElement(sequence, "p");
        builder.AddAttribute(sequence + 1, "class", "os-page__body-text");
        builder.AddAttribute(sequence + 2, ScopeAttribute);
        builder.AddContent(sequence + 3, L[textKey].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the text for preKey, then a link to href labelled with the text for linkKey, then
    /// the text for postKey, all in one paragraph. It uses ten sequence numbers; for example,
    /// called with 10 it occupies 10 to 19.
    /// </summary>
    private void AddLinkedParagraph(RenderTreeBuilder builder, int sequence, string preKey, string href, string linkKey, string postKey)
    {
        builder.OpenElement(sequence, "p");
        builder.AddAttribute(sequence + 1, "class", "os-page__body-text");
        builder.AddAttribute(sequence + 2, ScopeAttribute);
        builder.AddContent(sequence + 3, L[preKey].Value);
        builder.OpenElement(sequence + 4, "a");
        builder.AddAttribute(sequence + 5, "class", "os-page__link");
        builder.AddAttribute(sequence + 6, "href", href);
        builder.AddAttribute(sequence + 7, ScopeAttribute);
        builder.AddContent(sequence + 8, L[linkKey].Value);
        builder.CloseElement();
        builder.AddContent(sequence + 9, L[postKey].Value);
        builder.CloseElement();
    }
}
