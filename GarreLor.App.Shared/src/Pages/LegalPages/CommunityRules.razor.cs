/*
 * Builds the Community Rules page by hand on a Blazor render tree. It emits Open Graph tags first,
 * then a page wrapper holding a header with back button and title, a lazily loaded hero image, a
 * draft banner, an intro paragraph, six titled sections and a closing paragraph that links to the
 * member terms. Every visible string goes through Text, a key lookup on the injected localizer.
 * RenderSection and RenderTrailingLink each open their own region, so their inner sequence numbers
 * can restart at zero without clashing with the caller's numbers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

/// <summary>
/// Community Rules legal page at route <c>/legal/community-rules</c>.
/// </summary>
/// <remarks>
/// Binds the localized strings from <see cref="CommunityRulesResource"/> into the
/// shared legal-page chrome. The page stays anchored in the community-conduct rules
/// and cross-links the Member Terms, Youth Protection, and AI pages for the obligations
/// and categories covered elsewhere, without restating them.
/// </remarks>
[Route(PagePath)]
public class CommunityRules : ComponentBase
{
    /// <summary>
    /// One constant feeds both the Route attribute and the absolute og:url, so the page's route and
    /// its shared URL cannot drift apart.
    /// </summary>
    private const string PagePath = "/legal/community-rules";
    /// <summary>
    /// The same path serves as the img src and the Open Graph ImageUrl, so both always point at one
    /// file.
    /// </summary>
    private const string HeroImagePath = "_content/GarreLor.App.Shared/images/legal/community-rules.svg";

    /// <summary>
    /// Per-route URL builder used by the layout to emit <c>og:url</c>.
    /// </summary>
    [Inject]
    private IShareUrlService ShareUrls { get; set; } = null!;

    /// <summary>
    /// String localizer for the Community Rules resource. Backs both the body content
    /// and the head-meta title and description.
    /// </summary>
    [Inject]
    private IStringLocalizer<CommunityRulesResource> L { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed literals grouped by block (0–5, 10–11, 20–26, 30–34 and so on) so
    /// the renderer can match frames across renders; each call site keeps its number, numbers rise
    /// in source order, and new items should take an unused number inside a gap.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tag component is a sibling rendered before the page wrapper div, not inside it.
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", Text("CommunityRules_Title"));
        builder.AddComponentParameter(2, "Description", Text("CommunityRules_OgDescription"));
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
        builder.AddComponentParameter(4, "ImageUrl", HeroImagePath);
        builder.AddComponentParameter(5, "ImageAlt", Text("CommunityRules_HeroAlt"));
        builder.CloseComponent();

        // This wrapper stays open until the final CloseElement, after the content div closes.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "legal-page");

        builder.OpenElement(20, "header");
        builder.AddAttribute(21, "class", "legal-page__header");
        builder.OpenComponent<LegalBackButton>(22);
        builder.AddComponentParameter(23, "AriaLabel", Text("CommunityRules_BackToLegal"));
        builder.CloseComponent();
        builder.OpenElement(24, "h1");
        builder.AddAttribute(25, "class", "legal-page__title");
        builder.AddContent(26, Text("CommunityRules_Title"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "img");
        builder.AddAttribute(31, "class", "legal-page__hero");
        builder.AddAttribute(32, "src", HeroImagePath);
        builder.AddAttribute(33, "alt", Text("CommunityRules_HeroAlt"));
        builder.AddAttribute(34, "loading", "lazy");
        builder.CloseElement();

        builder.OpenComponent<LegalDraftBanner>(40);
        builder.CloseComponent();

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "legal-page__content");

        builder.OpenElement(52, "p");
        builder.AddAttribute(53, "class", "legal-page__lead");
        builder.AddContent(54, Text("CommunityRules_Intro"));
        builder.CloseElement();

        // Each section takes one outer sequence (60–65) because its region isolates the inner
        // numbers; the id is both the heading's id and the section's aria-labelledby target, so
        // ids must be unique on the page.
        RenderSection(builder, 60, "community-rules-conduct", "CommunityRules_Conduct_Title", "CommunityRules_Conduct_Body");
        RenderSection(builder, 61, "community-rules-prohibited", "CommunityRules_Prohibited_Title", "CommunityRules_Prohibited_Body");
        // Only the age and AI sections pass a link; the others fall back to the null defaults and
        // render plain body text.
        RenderSection(builder, 62, "community-rules-age", "CommunityRules_Age_Title", "CommunityRules_Age_Body",
            "/legal/youth-protection", "CommunityRules_YouthLinkText");
        RenderSection(builder, 63, "community-rules-ai", "CommunityRules_Ai_Title", "CommunityRules_Ai_Body",
            "/legal/ai", "CommunityRules_AiLinkText");
        RenderSection(builder, 64, "community-rules-moderation", "CommunityRules_Moderation_Title", "CommunityRules_Moderation_Body");
        RenderSection(builder, 65, "community-rules-enforcement", "CommunityRules_Enforcement_Title", "CommunityRules_Enforcement_Body");

        builder.OpenElement(70, "p");
        builder.AddAttribute(71, "class", "legal-page__body-text");
        builder.AddContent(72, Text("CommunityRules_PartOfMemberTerms"));
        // The link is appended inside the open paragraph, after its text, so it reads as the end
        // of that sentence.
        RenderTrailingLink(builder, 73, "/legal/member-terms", "CommunityRules_MemberTermsLinkText");
        builder.CloseElement();

        // The first close ends the content div and the second ends the legal-page wrapper opened
        // at sequence 10.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The indexer yields a LocalizedString, which converts implicitly to its string value here.
    /// </summary>
    private string Text(string key) => L[key];

    private void RenderSection(
        RenderTreeBuilder builder,
        int sequence,
        string id,
        string titleKey,
        string bodyKey,
        string? linkHref = null,
        string? linkTextKey = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "legal-page__section");
        builder.AddAttribute(2, "aria-labelledby", id);

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "class", "legal-page__section-heading");
        builder.AddContent(6, Text(titleKey));
        builder.CloseElement();

        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "legal-page__body-text");
        builder.AddContent(9, Text(bodyKey));
        // The link renders only when both href and text key are given; passing just one silently
        // drops the link.
        if (linkHref is not null && linkTextKey is not null)
        {
            RenderTrailingLink(builder, 10, linkHref, linkTextKey);
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderTrailingLink(RenderTreeBuilder builder, int sequence, string href, string textKey)
    {
        builder.OpenRegion(sequence);
        // The literal space separates the link from the preceding text and the period after the
        // anchor closes the sentence. For example, body text followed by "<a>link text</a>." is
        // emitted as three frames inside one region.
        builder.AddMarkupContent(0, " ");
        builder.OpenElement(1, "a");
        builder.AddAttribute(2, "class", "legal-page__link");
        builder.AddAttribute(3, "href", href);
        builder.AddContent(4, Text(textKey));
        builder.CloseElement();
        builder.AddMarkupContent(5, ".");
        builder.CloseRegion();
    }
}
