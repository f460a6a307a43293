/*
 * Renders the speaker terms page by building a Blazor render tree by hand. It emits share-preview
 * metadata first, then a page wrapper holding a header, hero image, draft banner and a content
 * block of titled sections. Section text comes from localizer keys built from each section name,
 * so a section name must match its resource keys. AddSection, AddParagraph and
 * AddParagraphWithLink each wrap their output in a region, which lets every call restart its
 * sequence numbers at zero.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

/// <summary>
/// Speaker terms page: share-preview tags, header, hero image and the localized
/// legal sections.
/// </summary>
[Route("/legal/speaker-terms")]
public class SpeakerTerms : ComponentBase
{
    /// <summary>
    /// Passed to the share URL service so the preview link names this page; it is the same path as
    /// the route attribute.
    /// </summary>
    private const string PagePath = "/legal/speaker-terms";

    private const string HeroImage = "_content/GarreLor.App.Shared/images/legal/speaker-terms.svg";

    /// <summary>
    /// Fixed HTML inserted verbatim through AddMarkupContent, so unlike the localized strings it is
    /// not encoded.
    /// </summary>
    private const string OdrLinkMarkup =
        "<p class=\"legal-page__body-text\"><a class=\"legal-page__link\" href=\"https://ec.europa.eu/consumers/odr/\" target=\"_blank\" rel=\"noopener noreferrer\">https://ec.europa.eu/consumers/odr/</a></p>";

    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

    [Inject] private IStringLocalizer<SpeakerTermsResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal constants grouped by block (0–5, 10–18, 20–24, 30–35,
        // 40–50), so each builder call keeps the same number on every render, which the diffing of
        // render trees depends on.
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", L["SpeakerTerms_Title"].Value);
        builder.AddComponentParameter(2, "Description", L["SpeakerTerms_OgDescription"].Value);
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
        builder.AddComponentParameter(4, "ImageUrl", HeroImage);
        builder.AddComponentParameter(5, "ImageAlt", L["SpeakerTerms_HeroAlt"].Value);
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "legal-page");

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, "class", "legal-page__header");
        builder.OpenComponent<LegalBackButton>(14);
        builder.AddComponentParameter(15, "AriaLabel", L["SpeakerTerms_BackToLegal"].Value);
        builder.CloseComponent();
        builder.OpenElement(16, "h1");
        builder.AddAttribute(17, "class", "legal-page__title");
        builder.AddContent(18, L["SpeakerTerms_Title"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "img");
        builder.AddAttribute(21, "class", "legal-page__hero");
        builder.AddAttribute(22, "src", HeroImage);
        builder.AddAttribute(23, "alt", L["SpeakerTerms_HeroAlt"].Value);
        builder.AddAttribute(24, "loading", "lazy");
        builder.CloseElement();

        builder.OpenComponent<LegalDraftBanner>(30);
        builder.CloseComponent();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "legal-page__content");
        builder.OpenElement(33, "p");
        builder.AddAttribute(34, "class", "legal-page__lead");
        builder.AddContent(35, L["SpeakerTerms_Intro"].Value);
        builder.CloseElement();

        // Each section gets its own region number from 40 to 50, and the helpers inside it count
        // again from 0.
        AddSection(builder, 40, "Scope",
            b => AddParagraphWithLink(b, 0, "SpeakerTerms_Scope_Body", "/legal/notice", "SpeakerTerms_NoticeLinkText"));
        AddSection(builder, 41, "Becoming", Body("Becoming"));
        AddSection(builder, 42, "Marketplace", Body("Marketplace"));
        AddSection(builder, 43, "Fees", Body("Fees"));
        AddSection(builder, 44, "Escrow", Body("Escrow"));
        // Payouts has two paragraphs, and the second is wrapped in an em element.
        AddSection(builder, 45, "Payouts", b =>
        {
            AddParagraph(b, 0, "SpeakerTerms_Payouts_Body");
            AddParagraph(b, 1, "SpeakerTerms_Payouts_DraftNote", emphasised: true);
        });
        AddSection(builder, 46, "Delivery", Body("Delivery"));
        AddSection(builder, 47, "Licence", Body("Licence"));
        AddSection(builder, 48, "Conduct",
            b => AddParagraphWithLink(b, 0, "SpeakerTerms_Conduct_Body", "/legal/community-rules", "SpeakerTerms_CommunityRulesLinkText"));
        AddSection(builder, 49, "Status", Body("Status"));
        AddSection(builder, 50, "Law", b =>
        {
            AddParagraph(b, 0, "SpeakerTerms_Law_Body");
            AddParagraph(b, 1, "SpeakerTerms_Law_OdrIntro");
            // The ODR link sits between the intro and participation paragraphs and takes its own
            // sequence number, 2.
            b.AddMarkupContent(2, OdrLinkMarkup);
            AddParagraph(b, 3, "SpeakerTerms_Law_OdrParticipation");
            AddParagraph(b, 4, "SpeakerTerms_Law_DraftNote", emphasised: true);
        });

        // Closes the content div and then the outer legal-page div; opens and closes must stay
        // balanced.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// For example, Body("Fees") yields a fragment that renders key SpeakerTerms_Fees_Body as one
    /// plain paragraph.
    /// </summary>
    private RenderFragment Body(string section) =>
        b => AddParagraph(b, 0, $"SpeakerTerms_{section}_Body");

    private void AddSection(RenderTreeBuilder builder, int sequence, string section, RenderFragment content)
    {
        // For example, "Licence" gives "speaker-terms-licence", used both as the heading id and as
        // aria-labelledby so the heading names the section. Distinct section names keep the ids
        // distinct.
        var anchor = "speaker-terms-" + section.ToLowerInvariant();

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "legal-page__section");
        builder.AddAttribute(2, "aria-labelledby", anchor);
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", anchor);
        builder.AddAttribute(5, "class", "legal-page__section-heading");
        // The title key follows the same pattern as the body key, for example
        // SpeakerTerms_Escrow_Title.
        builder.AddContent(6, L[$"SpeakerTerms_{section}_Title"].Value);
        builder.CloseElement();
        // The supplied fragment renders after the heading, inside the section element.
        builder.AddContent(7, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddParagraph(RenderTreeBuilder builder, int sequence, string key, bool emphasised = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "legal-page__body-text");
        // The em element is opened and closed under the same flag, so the paragraph stays
        // balanced. The text keeps sequence 3 whether or not em is present.
        if (emphasised)
        {
            builder.OpenElement(2, "em");
        }
        builder.AddContent(3, L[key].Value);
        if (emphasised)
        {
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddParagraphWithLink(RenderTreeBuilder builder, int sequence, string bodyKey, string href, string linkKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "legal-page__body-text");
        // Produces body text, a space, the link and a closing period, so the body string should
        // read as a sentence that ends just before the link.
        builder.AddContent(2, L[bodyKey].Value);
        builder.AddMarkupContent(3, " ");
        builder.OpenElement(4, "a");
        builder.AddAttribute(5, "class", "legal-page__link");
        builder.AddAttribute(6, "href", href);
        builder.AddContent(7, L[linkKey].Value);
        builder.CloseElement();
        builder.AddMarkupContent(8, ".");
        builder.CloseElement();
        builder.CloseRegion();
    }
}
