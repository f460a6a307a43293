/*
 * Renders the writer terms page at a fixed route by building its render tree in code.
 * BuildRenderTree first emits share metadata and the browser title. It then emits a header, hero
 * image, draft banner and version line. Finally it walks the static Sections table to output one
 * headed section per entry. Every visible string comes from the injected localizer by resource
 * key, so the table holds keys rather than text. One key can feed both metadata and visible
 * content, as the title and first section body do.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

[Route("/legal/writer-terms")]
public class WriterTerms : ComponentBase
{
    /// <summary>
    /// Passed to the share URL service to build the absolute page URL for the share tags; it
    /// matches the Route attribute value so shared links lead back to this page.
    /// </summary>
    private const string PagePath = "/legal/writer-terms";
    private const string HeroImageUrl = "_content/GarreLor.App.Shared/images/legal/writer-terms.svg";
    /// <summary>
    /// Added as a valueless attribute to every element this component opens itself, so stylesheet
    /// selectors keyed on that attribute match them; the child components rendered here do not
    /// receive it.
    /// </summary>
    private const string ScopeId = "b-xydlxonmdo";
    /// <summary>
    /// TermsVersion fills placeholder {0} and EffectiveDate fills {1} of the localized version
    /// label.
    /// </summary>
    private const int TermsVersion = 1;
    private static readonly DateTime EffectiveDate = new(2026, 5, 1);

    /// <summary>
    /// Array order is render order. Each Id becomes both the h2 id and its section's
    /// aria-labelledby target, so Ids must stay unique on the page. The three entries with a link
    /// path and link text key get a trailing link; the other twelve render plain body text.
    /// </summary>
    private static readonly LegalSection[] Sections =
    {
        new("writer-terms-s1", "WriterTerms_Section1_Heading", "WriterTerms_Section1_Body"),
        new("writer-terms-s2", "WriterTerms_Section2_Heading", "WriterTerms_Section2_Body"),
        new("writer-terms-licence", "WriterTerms_Licence_Title", "WriterTerms_Licence_Body"),
        new("writer-terms-s3", "WriterTerms_Section3_Heading", "WriterTerms_Section3_Body"),
        new("writer-terms-s4", "WriterTerms_Section4_Heading", "WriterTerms_Section4_Body"),
        new("writer-terms-ai", "WriterTerms_Ai_Title", "WriterTerms_Ai_Body", "/legal/ai", "WriterTerms_AiLinkText"),
        new("writer-terms-s5", "WriterTerms_Section5_Heading", "WriterTerms_Section5_Body"),
        new("writer-terms-revshare", "WriterTerms_RevShare_Title", "WriterTerms_RevShare_Body", "/legal/revenue-share", "WriterTerms_RevShareLinkText"),
        new("writer-terms-speaker", "WriterTerms_Speaker_Title", "WriterTerms_Speaker_Body", "/legal/speaker-terms", "WriterTerms_SpeakerLinkText"),
        new("writer-terms-payouts", "WriterTerms_Payouts_Title", "WriterTerms_Payouts_Body"),
        new("writer-terms-s6", "WriterTerms_Section6_Heading", "WriterTerms_Section6_Body"),
        new("writer-terms-s7", "WriterTerms_Section7_Heading", "WriterTerms_Section7_Body"),
        new("writer-terms-s8", "WriterTerms_Section8_Heading", "WriterTerms_Section8_Body"),
        new("writer-terms-s9", "WriterTerms_Section9_Heading", "WriterTerms_Section9_Body"),
        new("writer-terms-s10", "WriterTerms_Section10_Heading", "WriterTerms_Section10_Body"),
    };

    /// <summary>
    /// Both properties are set by dependency injection before the first render; the null-forgiving
    /// initialiser only silences the nullable warning.
    /// </summary>
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private IStringLocalizer<WriterTermsResource> L { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames between renders; gaps
    /// in the numbering do no harm.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", L["WriterTerms_Title"].Value);
        // The share description reuses the first section's body text instead of a separate key.
        builder.AddComponentParameter(2, "Description", L["WriterTerms_Section1_Body"].Value);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
        builder.AddComponentParameter(4, "ImageUrl", HeroImageUrl);
        builder.AddComponentParameter(5, "ImageAlt", L["WriterTerms_HeroAlt"].Value);
        builder.CloseComponent();

        builder.OpenComponent<PageTitle>(6);
        // The fragment gets its own builder, so its sequence numbering starts again at 0.
        builder.AddComponentParameter(7, "ChildContent",
            (RenderFragment)(title => title.AddContent(0, L["WriterTerms_PageTitle"].Value)));
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "legal-page");
        builder.AddAttribute(12, ScopeId);

        builder.OpenElement(13, "header");
        builder.AddAttribute(14, "class", "legal-page__header");
        builder.AddAttribute(15, ScopeId);
        builder.OpenComponent<LegalBackButton>(16);
        builder.AddComponentParameter(17, "AriaLabel", L["WriterTerms_BackToLegal"].Value);
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\n");
        builder.OpenElement(19, "h1");
        builder.AddAttribute(20, "class", "legal-page__title");
        builder.AddAttribute(21, ScopeId);
        builder.AddContent(22, L["WriterTerms_Title"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "img");
        builder.AddAttribute(24, "class", "legal-page__hero");
        builder.AddAttribute(25, "src", HeroImageUrl);
        builder.AddAttribute(26, "alt", L["WriterTerms_HeroAlt"].Value);
        builder.AddAttribute(27, "loading", "lazy");
        builder.AddAttribute(28, ScopeId);
        builder.CloseElement();

        builder.OpenComponent<LegalDraftBanner>(29);
        builder.CloseComponent();

        builder.OpenElement(30, "p");
        builder.AddAttribute(31, "class", "legal-page__version");
        builder.AddAttribute(32, "data-testid", "writer-terms-version");
        builder.AddAttribute(33, ScopeId);
        // Formatting uses the current culture. For example, a label of "Version {0}" renders as
        // "Version 1" and leaves the date out; a label naming a placeholder beyond {1} throws
        // FormatException.
        builder.AddContent(34, string.Format(L["WriterTerms_VersionLabel"].Value, TermsVersion, EffectiveDate));
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "legal-page__content");
        builder.AddAttribute(37, ScopeId);

        foreach (var section in Sections)
        {
            // Every pass reuses sequence numbers 40 to 59, so each section is a repeated sibling
            // of the same shape.
            builder.OpenElement(40, "section");
            builder.AddAttribute(41, "class", "legal-page__section");
            builder.AddAttribute(42, "aria-labelledby", section.Id);
            builder.AddAttribute(43, ScopeId);

            builder.OpenElement(44, "h2");
            builder.AddAttribute(45, "id", section.Id);
            builder.AddAttribute(46, "class", "legal-page__section-heading");
            builder.AddAttribute(47, ScopeId);
            builder.AddContent(48, L[section.HeadingKey].Value);
            builder.CloseElement();

            builder.OpenElement(49, "p");
            builder.AddAttribute(50, "class", "legal-page__body-text");
            builder.AddAttribute(51, ScopeId);
            builder.AddContent(52, L[section.BodyKey].Value);
            // Both values are required; a section with only one of them renders no link. With
            // both, the paragraph reads body, space, link, then a full stop.
            if (section.LinkHref is not null && section.LinkTextKey is not null)
            {
                builder.AddMarkupContent(53, " ");
                builder.OpenElement(54, "a");
                builder.AddAttribute(55, "class", "legal-page__link");
                builder.AddAttribute(56, "href", section.LinkHref);
                builder.AddAttribute(57, ScopeId);
                builder.AddContent(58, L[section.LinkTextKey].Value);
                builder.CloseElement();
                builder.AddMarkupContent(59, ".");
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // Closes the content div, then the outer page div.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The link fields default to null, so entries without a link need only three arguments.
    /// </summary>
    private sealed record LegalSection(
        string Id,
        string HeadingKey,
        string BodyKey,
        string? LinkHref = null,
        string? LinkTextKey = null);
}
