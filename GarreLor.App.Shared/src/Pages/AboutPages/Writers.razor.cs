/*
 * Builds the writers about page directly as a render tree. It starts with an OpenGraphTags
 * component carrying localized meta text, the absolute page URL and a JSON-LD document. It then
 * renders a page div holding a hero with a back link and image, followed by a content div of
 * sections. Most sections come from RenderSection, and each call owns a block of sequence numbers
 * that starts at its base. A narration section is added only when the marketplace payment policy
 * allows it, and its link only on the "Web" form factor.
 */
namespace GarreLor.App.Shared.Pages.AboutPages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Resources;
using Microsoft.Extensions.Localization;

/// <summary>
/// About page for writers.
/// </summary>
[Route("/about/writers")]
public class Writers : ComponentBase
{
    private const string PagePath = "/about/writers";
    private const string ImagePath = "_content/GarreLor.App.Shared/images/about/writers.svg";
    /// <summary>
    /// Added as a valueless attribute to each element so that styles scoped by this attribute, as
    /// Blazor CSS isolation generates them, still match. An element rendered without it would not
    /// get those rules.
    /// </summary>
    private const string ScopeId = "b-jqphuamz3b";
    /// <summary>
    /// Whitespace markup between sections; it only shapes the emitted HTML text, not the element
    /// structure.
    /// </summary>
    private const string SectionGap = "\r\n\r\n        ";

    [Inject] private IFormFactor FormFactor { get; set; } = null!;

    [Inject] private IMarketplacePaymentPolicy Marketplace { get; set; } = null!;

    [Inject] private IStringLocalizer<GarreLor.App.Shared.Resources.WritersResource> L { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", L["Writers_MetaTitle"].Value);
        builder.AddComponentParameter(2, "Description", L["Writers_MetaDescription"].Value);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
        builder.AddComponentParameter(4, "ImageUrl", ImagePath);
        builder.AddComponentParameter(5, "ImageAlt", L["Writers_HeroAlt"].Value);
        // The JSON-LD reuses the hero's title and subtitle keys. Its parent entry is "About" at
        // "/about", the same target as the hero's back link.
        builder.AddComponentParameter(6, "JsonLdDocument", SchemaOrgBuilder.BuildAboutDocument(
            ShareUrls,
            PagePath,
            L["Writers_Title"].Value,
            L["Writers_Subtitle"].Value,
            ImagePath,
            "About",
            "/about"));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n\r\n");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "os-page");
        builder.AddAttribute(10, "data-testid", "writers-page");
        builder.AddAttribute(11, ScopeId);

        builder.OpenComponent<PageHero>(12);
        builder.AddComponentParameter(13, "Title", L["Writers_Title"].Value);
        builder.AddComponentParameter(14, "Description", L["Writers_Subtitle"].Value);
        // Breadcrumb and Art are passed as RenderFragment parameters. Their lambdas write into the
        // builder they are given when the hero renders them.
        builder.AddAttribute(15, "Breadcrumb", (RenderFragment)(hero =>
        {
            hero.OpenElement(16, "a");
            hero.AddAttribute(17, "class", "page-hero__back");
            hero.AddAttribute(18, "href", "/about");
            hero.AddAttribute(19, "data-testid", "writers-back");
            hero.AddAttribute(20, ScopeId);
            hero.AddMarkupContent(21, "← ");
            hero.AddContent(22, L["Writers_BackToAbout"].Value);
            hero.CloseElement();
        }));
        builder.AddAttribute(23, "Art", (RenderFragment)(hero =>
        {
            hero.OpenElement(24, "img");
            hero.AddAttribute(25, "src", ImagePath);
            hero.AddAttribute(26, "alt", L["Writers_HeroAlt"].Value);
            hero.AddAttribute(27, ScopeId);
            hero.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(28, "\r\n\r\n    ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "os-page__content");
        builder.AddAttribute(31, ScopeId);

        // Each RenderSection call uses sequence numbers from its base through base+13, and the
        // bases are spaced 20 apart. For example, intro takes 100–113 and its gap takes 119, and
        // the next block starts at 120. The narration block fits in 180–201, before earn at 220.
        // Blazor matches frames across renders by these numbers, so a new section needs its own
        // unused range.
        RenderSection(builder, 100, "intro", "Writers_Intro_Heading", "Writers_Lead1", "Writers_Lead2");
        builder.AddMarkupContent(119, SectionGap);
        RenderSection(builder, 120, "create", "Writers_Create_Heading", "Writers_Create_P1", "Writers_Create_P2", "Writers_Create_P3");
        builder.AddMarkupContent(139, SectionGap);
        RenderSection(builder, 140, "serial", "Writers_Serial_Heading", "Writers_Serial_P1", "Writers_Serial_P2");
        builder.AddMarkupContent(159, SectionGap);
        RenderSection(builder, 160, "aitools", "Writers_AiTools_Heading", "Writers_AiTools_P1", "Writers_AiTools_P2", "Writers_AiTools_P3");

        // Narration is written out by hand because it may add a link paragraph. When payment is
        // disallowed, nothing is emitted between the aitools and earn sections.
        if (Marketplace.AllowMarketplacePayment)
        {
            builder.OpenElement(180, "section");
            builder.AddAttribute(181, "class", "os-page__section");
            // Follows the writers-{name}-heading-v2 pattern that RenderSection uses. It must equal
            // the h2 id below for aria-labelledby to resolve.
            builder.AddAttribute(182, "aria-labelledby", "writers-narration-heading-v2");
            builder.AddAttribute(183, ScopeId);
            builder.OpenElement(184, "h2");
            builder.AddAttribute(185, "id", "writers-narration-heading-v2");
            builder.AddAttribute(186, "class", "os-page__section-heading");
            builder.AddAttribute(187, ScopeId);
            builder.AddContent(188, L["Writers_Narration_Heading"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(189, "\r\n                ");
            builder.OpenElement(190, "p");
            builder.AddAttribute(191, "class", "os-page__body-text");
            builder.AddAttribute(192, ScopeId);
            builder.AddContent(193, L["Writers_Narration_Body"].Value);
            builder.CloseElement();

            // Exact, case-sensitive comparison with "Web"; any other form factor gets the
            // narration text without the link.
            if (FormFactor.GetFormFactor() == "Web")
            {
                builder.OpenElement(194, "p");
                builder.AddAttribute(195, "class", "os-page__body-text");
                builder.AddAttribute(196, ScopeId);
                builder.OpenElement(197, "a");
                builder.AddAttribute(198, "class", "os-page__link");
                builder.AddAttribute(199, "href", "/about/for-speakers");
                builder.AddAttribute(200, ScopeId);
                builder.AddContent(201, L["Writers_Narration_LinkText"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        RenderSection(builder, 220, "earn", "Writers_Earn_Heading", "Writers_Earn_P1", "Writers_Earn_P2");
        builder.AddMarkupContent(239, SectionGap);
        RenderSection(builder, 240, "grow", "Writers_Grow_Heading", "Writers_Grow_P1", "Writers_Grow_P2");
        builder.AddMarkupContent(259, SectionGap);
        RenderSection(builder, 260, "rights", "Writers_Rights_Heading", "Writers_Rights_P1", "Writers_Rights_P2");
        builder.AddMarkupContent(279, SectionGap);
        RenderSection(builder, 280, "ai", "Writers_Ai_Heading", "Writers_Ai_P1", "Writers_Ai_P2");

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits an h2 that labels the section through aria-labelledby, then one paragraph per key in
    /// the order given. With no paragraph keys, only the heading is rendered. For name "intro", the
    /// id is "writers-intro-heading-v2".
    /// </summary>
    private void RenderSection(RenderTreeBuilder builder, int sequence, string name, string headingKey, params string[] paragraphKeys)
    {
        var headingId = $"writers-{name}-heading-v2";

        builder.OpenElement(sequence, "section");
        builder.AddAttribute(sequence + 1, "class", "os-page__section");
        builder.AddAttribute(sequence + 2, "aria-labelledby", headingId);
        builder.AddAttribute(sequence + 3, ScopeId);

        builder.OpenElement(sequence + 4, "h2");
        builder.AddAttribute(sequence + 5, "id", headingId);
        builder.AddAttribute(sequence + 6, "class", "os-page__section-heading");
        builder.AddAttribute(sequence + 7, ScopeId);
        builder.AddContent(sequence + 8, L[headingKey].Value);
        builder.CloseElement();

        // Every iteration reuses base+9 through base+13, the numbering Blazor expects for frames
        // that come from the same source position inside a loop.
        foreach (var paragraphKey in paragraphKeys)
        {
            builder.AddMarkupContent(sequence + 9, "\r\n            ");
            builder.OpenElement(sequence + 10, "p");
            builder.AddAttribute(sequence + 11, "class", "os-page__body-text");
            builder.AddAttribute(sequence + 12, ScopeId);
            builder.AddContent(sequence + 13, L[paragraphKey].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
