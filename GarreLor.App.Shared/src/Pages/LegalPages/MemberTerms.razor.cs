using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

[Route("/legal/member-terms")]
public class MemberTerms : ComponentBase
{
    /// <summary>
    /// Must match the Route template above, because it is turned into the absolute PageUrl handed
    /// to OpenGraphTags.
    /// </summary>
    private const string PagePath = "/legal/member-terms";
    /// <summary>
    /// Used both as the Open Graph image and as the visible hero img src, so changing it updates
    /// both.
    /// </summary>
    private const string HeroImageUrl = "_content/GarreLor.App.Shared/images/legal/member-terms.svg";
    private const string BodyTextClass = "legal-page__body-text";

    /// <summary>
    /// AddMarkupContent emits this as raw HTML rather than encoded text. Its class is written out
    /// literally, so it will not follow changes to BodyTextClass.
    /// </summary>
    private const string OdrLinkMarkup =
        "<p class=\"legal-page__body-text\"><a class=\"legal-page__link\" href=\"https://ec.europa.eu/consumers/odr/\" target=\"_blank\" rel=\"noopener noreferrer\">https://ec.europa.eu/consumers/odr/</a></p>";

    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private IStringLocalizer<MemberTermsResource> L { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are hard-coded so that each source position keeps the same number on every
    /// render, which Blazor's diffing relies on. Top-level calls use 0–5 for the tags, 10–31 for
    /// the page shell, and 32 and 40–51 for the content blocks.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Title and ImageAlt reuse the same resource keys as the h1 and the hero alt text, so the
        // share preview and the page stay in step.
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", Text("MemberTerms_Title"));
        builder.AddComponentParameter(2, "Description", Text("MemberTerms_OgDescription"));
        builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl(PagePath));
        builder.AddComponentParameter(4, "ImageUrl", HeroImageUrl);
        builder.AddComponentParameter(5, "ImageAlt", Text("MemberTerms_HeroAlt"));
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "legal-page");

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, "class", "legal-page__header");
        builder.OpenComponent<LegalBackButton>(14);
        builder.AddComponentParameter(15, "AriaLabel", Text("MemberTerms_BackToLegal"));
        builder.CloseComponent();
        builder.OpenElement(16, "h1");
        builder.AddAttribute(17, "class", "legal-page__title");
        builder.AddContent(18, Text("MemberTerms_Title"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "img");
        builder.AddAttribute(21, "class", "legal-page__hero");
        builder.AddAttribute(22, "src", HeroImageUrl);
        builder.AddAttribute(23, "alt", Text("MemberTerms_HeroAlt"));
        builder.AddAttribute(24, "loading", "lazy");
        builder.CloseElement();

        // Opened and closed with no parameters, so the banner renders with its own defaults.
        builder.OpenComponent<LegalDraftBanner>(25);
        builder.CloseComponent();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "legal-page__content");

        // Uses the lead class instead of BodyTextClass, which sets the introduction apart from the
        // section bodies.
        AddParagraphWithLink(builder, 32, "legal-page__lead", "MemberTerms_Intro", "/legal/notice", "MemberTerms_NoticeLinkText");

        // Each part name drives both the heading id and the title resource key, so part names must
        // stay unique. Each body lambda numbers from 10 because AddSection already uses 0–6 inside
        // the same region.
        AddSection(builder, 40, "Scope", b => AddParagraph(b, 10, "MemberTerms_Scope_Body"));
        AddSection(builder, 41, "Eligibility", b =>
            AddParagraphWithLink(b, 10, BodyTextClass, "MemberTerms_Eligibility_Body", "/legal/youth-protection", "MemberTerms_YouthLinkText"));
        AddSection(builder, 42, "Service", b =>
            AddParagraphWithLink(b, 10, BodyTextClass, "MemberTerms_Service_Body", "/legal/community-rules", "MemberTerms_CommunityRulesLinkText"));
        AddSection(builder, 43, "Content", b => AddParagraph(b, 10, "MemberTerms_Content_Body"));
        AddSection(builder, 44, "Paid", b => AddParagraph(b, 10, "MemberTerms_Paid_Body"));
        AddSection(builder, 45, "Ip", b => AddParagraph(b, 10, "MemberTerms_Ip_Body"));
        AddSection(builder, 46, "Withdrawal", b =>
        {
            AddParagraph(b, 10, "MemberTerms_Withdrawal_Body");
            AddParagraph(b, 11, "MemberTerms_Withdrawal_DraftNote", emphasized: true);
        });
        AddSection(builder, 47, "Liability", b =>
        {
            AddParagraph(b, 10, "MemberTerms_Liability_Body");
            AddParagraph(b, 11, "MemberTerms_Liability_DraftNote", emphasized: true);
        });
        AddSection(builder, 48, "Changes", b => AddParagraph(b, 10, "MemberTerms_Changes_Body"));
        AddSection(builder, 49, "Data", b =>
            AddParagraphWithLink(b, 10, BodyTextClass, "MemberTerms_Data_Body", "/legal/privacy", "MemberTerms_PrivacyLinkText"));
        AddSection(builder, 50, "Termination", b =>
            AddParagraphWithLink(b, 10, BodyTextClass, "MemberTerms_Termination_Body", "/legal/delete-account", "MemberTerms_DeleteLinkText"));
        AddSection(builder, 51, "Law", b =>
        {
            AddParagraph(b, 10, "MemberTerms_Law_Body");
            AddParagraph(b, 11, "MemberTerms_Law_OdrIntro");
            // Sequence 12 sits between the paragraphs at 11 and 13 inside the Law section's
            // region.
            b.AddMarkupContent(12, OdrLinkMarkup);
            AddParagraph(b, 13, "MemberTerms_Law_OdrParticipation");
        });

        builder.CloseElement();
        builder.CloseElement();
    }

    private string Text(string key) => L[key];

    /// <summary>
    /// Wraps a section in its own region so that the nested helpers can restart numbering at 0. For
    /// example, part "Withdrawal" gives the id "member-terms-withdrawal" and the title key
    /// "MemberTerms_Withdrawal_Title". The id also feeds aria-labelledby, which ties the section to
    /// its h2.
    /// </summary>
    private void AddSection(RenderTreeBuilder builder, int sequence, string part, Action<RenderTreeBuilder> addBody)
    {
        var headingId = "member-terms-" + part.ToLowerInvariant();

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "legal-page__section");
        builder.AddAttribute(2, "aria-labelledby", headingId);
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", headingId);
        builder.AddAttribute(5, "class", "legal-page__section-heading");
        builder.AddContent(6, Text($"MemberTerms_{part}_Title"));
        builder.CloseElement();
        // The body is written after the h2 closes but before the section closes, so any body
        // content ends up inside the section after its heading.
        addBody(builder);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs in its own region so that callers can pass any sequence that is free in their scope.
    /// </summary>
    private void AddParagraph(RenderTreeBuilder builder, int sequence, string key, bool emphasized = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", BodyTextClass);
        // The two branches use different sequences (2–3 versus 4), so the diff sees the emphasized
        // and plain forms as different content.
        if (emphasized)
        {
            builder.OpenElement(2, "em");
            builder.AddContent(3, Text(key));
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(4, Text(key));
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the localized text, a space, a link, and then a closing period, for example "… see "
    /// + link text + ".". The href is used exactly as passed, so callers supply in-app paths such
    /// as "/legal/privacy".
    /// </summary>
    private void AddParagraphWithLink(RenderTreeBuilder builder, int sequence, string cssClass, string key, string href, string linkTextKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, Text(key));
        // Markup content is used because a lone space is needed between the text and the link.
        builder.AddMarkupContent(3, " ");
        builder.OpenElement(4, "a");
        builder.AddAttribute(5, "class", "legal-page__link");
        builder.AddAttribute(6, "href", href);
        builder.AddContent(7, Text(linkTextKey));
        builder.CloseElement();
        builder.AddMarkupContent(8, ".");
        builder.CloseElement();
        builder.CloseRegion();
    }
}
