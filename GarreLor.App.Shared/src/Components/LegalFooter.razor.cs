using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

public class LegalFooter : ComponentBase
{
    /// <summary>
    /// Injected as raw markup. `aria-hidden` keeps screen readers from reading the dot aloud. The
    /// surrounding newlines become whitespace, so the dot does not touch its neighbours.
    /// </summary>
    private const string SeparatorMarkup =
        "\n<span class=\"legal-footer__separator\" aria-hidden=\"true\">·</span>\n";

    private const string HeartPathMarkup =
        "<path d=\"M20.84 4.61a5.5 5.5 0 0 0-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 0 0-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 0 0 0-7.78z\"></path>";

    private const string BrandLinkMarkup =
        "<a class=\"legal-footer__brand-link\" href=\"https://www.maplestudio.example\" target=\"_blank\" rel=\"noopener noreferrer\">Maple Studio</a>";

    /// <summary>
    /// `LL` supplies the legal page titles and `L` supplies the footer's own strings.
    /// </summary>
    [Inject]
    private IStringLocalizer<LegalResource> LL { get; set; } = default!;

    [Inject]
    private IStringLocalizer<LayoutResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "footer");
        builder.AddAttribute(1, "class", "legal-footer");
        builder.AddAttribute(2, "role", "contentinfo");

        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "legal-footer__line legal-footer__line--top");

        builder.OpenElement(5, "span");
        // The `Footer_Copyright` string must contain a `{0}` placeholder for the year. The year is
        // taken in UTC at render time, so around New Year it can differ from the visitor's local
        // year.
        builder.AddContent(6, string.Format(L["Footer_Copyright"].Value, DateTime.UtcNow.Year));
        builder.CloseElement();

        builder.AddMarkupContent(7, SeparatorMarkup);

        builder.OpenElement(8, "span");
        builder.AddContent(9, L["Footer_CraftedWith"].Value);
        // A newline inserted as markup becomes a whitespace text node, which keeps the phrase, the
        // icon and the following text from running together.
        builder.AddMarkupContent(10, "\n");
        builder.OpenElement(11, "svg");
        builder.AddAttribute(12, "class", "legal-footer__heart");
        builder.AddAttribute(13, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(14, "width", "14");
        builder.AddAttribute(15, "height", "14");
        builder.AddAttribute(16, "viewBox", "0 0 24 24");
        builder.AddAttribute(17, "fill", "currentColor");
        builder.AddAttribute(18, "role", "img");
        // `role="img"` together with a localized `aria-label` makes the decorative heart announce
        // as meaningful text instead of being skipped.
        builder.AddAttribute(19, "aria-label", L["Footer_HeartLabel"].Value);
        builder.AddMarkupContent(20, HeartPathMarkup);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n");
        builder.AddContent(22, L["Footer_By"].Value);
        builder.AddMarkupContent(23, "\n");
        builder.AddMarkupContent(24, BrandLinkMarkup);
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(25, "\n");

        builder.OpenElement(26, "nav");
        builder.AddAttribute(27, "class", "legal-footer__line legal-footer__line--links");
        builder.AddAttribute(28, "aria-label", L["Footer_LegalLinksLabel"].Value);

        // Only the first link passes `false`, so separators appear between links and never before
        // the first one. Each call needs its own outer sequence number (29–36).
        AddLegalLink(builder, 29, "/legal/notice", LL["Legal_NoticeTitle"].Value, null, false);
        AddLegalLink(builder, 30, "/legal/privacy", LL["Legal_PrivacyTitle"].Value, null, true);
        AddLegalLink(builder, 31, "/legal/member-terms", LL["Legal_MemberTermsTitle"].Value, null, true);
        AddLegalLink(builder, 32, "/legal/community-rules", LL["Legal_CommunityRulesTitle"].Value, null, true);
        AddLegalLink(builder, 33, "/legal/youth-protection", LL["Legal_YouthProtectionTitle"].Value, null, true);
        AddLegalLink(builder, 34, "/blog", L["Footer_Blog"].Value, null, true);
        AddLegalLink(builder, 35, "/about/team", L["Footer_Team"].Value, "footer-team-link", true);
        AddLegalLink(builder, 36, "/about/editorial-standards", L["Footer_EditorialStandards"].Value, "footer-editorial-standards-link", true);

        builder.CloseElement();

        builder.CloseElement();
    }

    private static void AddLegalLink(RenderTreeBuilder builder, int sequence, string href, string text, string? testId, bool withSeparator)
    {
        // The region gives this helper its own sequence space. That lets the numbers 0–5 inside it
        // repeat across calls without clashing with the caller's numbers.
        builder.OpenRegion(sequence);
        if (withSeparator)
        {
            builder.AddMarkupContent(0, SeparatorMarkup);
        }

        builder.OpenElement(1, "a");
        builder.AddAttribute(2, "class", "legal-footer__legal-link");
        builder.AddAttribute(3, "href", href);
        // With a null `testId`, the `data-testid` attribute is left out entirely.
        if (testId is not null)
        {
            builder.AddAttribute(4, "data-testid", testId);
        }

        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
