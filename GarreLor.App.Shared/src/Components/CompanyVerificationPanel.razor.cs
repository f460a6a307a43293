/*
 * Renders a static verification block: a localized heading and intro, a definition list with the
 * legal name and register entry, then a list of outbound registry links ending with an internal
 * legal-notice link. BuildRenderTree emits everything in one pass. Its only inputs are the
 * injected localizer, which supplies every visible label, and IdPrefix, which names the heading
 * that the section's aria-labelledby points at. The legal name, register data and link targets are
 * literals, so changing them means editing this class.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Trust surface that lets readers (and crawlers) verify the operating
/// company out-of-process. Surfaces the legal name, the register
/// reference, and direct links to public registry mirrors, followed by
/// a link to the legal notice page.
/// </summary>
public class CompanyVerificationPanel : ComponentBase
{
    [Inject] private IStringLocalizer<CompanyResource> L { get; set; } = default!;

    /// <summary>
    /// Heading id prefix so the same panel can appear on multiple
    /// surfaces without id collisions.
    /// </summary>
    [Parameter] public string IdPrefix { get; set; } = "company";

    /// <summary>
    /// Expression-bodied, so the records and their localizer lookups are rebuilt on every read,
    /// which here means once per render in the foreach. Collection order is the order of the
    /// rendered list items.
    /// </summary>
    private IEnumerable<VerificationLink> ExternalLinks =>
    [
        new(L["Company_Verify_NorthData"], "https://www.northdata.com/Sample%20Publishing%20GmbH,%20Sampletown/HRB%20100000"),
        new(L["Company_Verify_OpenRegister"], "https://openregister.de/company/DE-HRB-X0000-100000"),
        new(L["Company_Verify_CompanyHouse"], "https://www.companyhouse.de/Sample-Publishing-GmbH-Sampletown"),
        new(L["Company_Verify_Buchmesse"], "https://www.leipziger-buchmesse.de/exhibitors-products/exhibitor/buchmesse/sample-publishing-gmbh/1000"),
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With the default prefix this yields company-verify-heading. The same string feeds both
        // the heading id and aria-labelledby, so two panels on one page need different prefixes to
        // keep the ids unique.
        var headingId = IdPrefix + "-verify-heading";

        // Sequence numbers are fixed literals that Blazor uses to diff render output, so each
        // frame in the source keeps its own ascending literal.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "company-verify");
        builder.AddAttribute(2, "aria-labelledby", headingId);
        builder.AddAttribute(3, "data-testid", "company-verification");

        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "id", headingId);
        builder.AddAttribute(6, "class", "company-verify__heading");
        builder.AddContent(7, L["Company_Verify_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "company-verify__intro");
        builder.AddContent(10, L["Company_Verify_Intro"].Value);
        builder.CloseElement();

        builder.OpenElement(11, "dl");
        builder.AddAttribute(12, "class", "company-verify__facts");

        builder.OpenElement(13, "dt");
        builder.AddAttribute(14, "class", "company-verify__term");
        builder.AddContent(15, L["Company_Verify_LegalNameLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(16, "dd");
        builder.AddAttribute(17, "class", "company-verify__value");
        builder.AddAttribute(18, "data-testid", "company-verification-legal-name");
        builder.AddContent(19, "Sample Publishing GmbH");
        builder.CloseElement();

        builder.OpenElement(20, "dt");
        builder.AddAttribute(21, "class", "company-verify__term");
        builder.AddContent(22, L["Company_Verify_RegisterLabel"].Value);
        builder.CloseElement();
        builder.OpenElement(23, "dd");
        builder.AddAttribute(24, "class", "company-verify__value");
        builder.AddAttribute(25, "data-testid", "company-verification-register");
        builder.AddContent(26, "Amtsgericht Sampletown");
        // Three content frames render as one run of text: the court, a comma separator, then the
        // register number.
        builder.AddContent(27, ", ");
        builder.AddContent(28, "HRB 100000");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(29, "ul");
        builder.AddAttribute(30, "class", "company-verify__links");
        builder.AddAttribute(31, "aria-label", L["Company_Verify_LinksLabel"].Value);

        // Each iteration reuses sequence numbers 32 to 41, which is what the diff expects for
        // frames emitted from one source location inside a loop.
        foreach (var link in ExternalLinks)
        {
            builder.OpenElement(32, "li");
            builder.OpenElement(33, "a");
            builder.AddAttribute(34, "class", "company-verify__link");
            builder.AddAttribute(35, "href", link.Url);
            builder.AddAttribute(36, "target", "_blank");
            // noopener and noreferrer give the new tab no handle to this window and send no
            // Referer, and me marks the target as describing the same entity.
            builder.AddAttribute(37, "rel", "noopener noreferrer me");
            builder.AddAttribute(38, "data-testid", "company-verification-link");
            builder.OpenElement(39, "span");
            builder.AddContent(40, link.Label);
            builder.CloseElement();
            // The inline icon is aria-hidden, so screen readers announce only the span label.
            builder.AddMarkupContent(41,
                "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
                + "<path d=\"M18 13v6a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2h6\"></path>"
                + "<polyline points=\"15 3 21 3 21 9\"></polyline>"
                + "<line x1=\"10\" y1=\"14\" x2=\"21\" y2=\"3\"></line></svg>");
            builder.CloseElement();
            builder.CloseElement();
        }

        // This link is site-relative and sets no target or rel, so unlike the registry links it
        // navigates in the current tab.
        builder.OpenElement(42, "li");
        builder.OpenElement(43, "a");
        builder.AddAttribute(44, "class", "company-verify__link");
        builder.AddAttribute(45, "href", "/legal/notice");
        builder.AddAttribute(46, "data-testid", "company-verification-impressum");
        builder.OpenElement(47, "span");
        builder.AddContent(48, L["Company_Verify_Impressum"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Pairs a localized caption with a URL and is used only by ExternalLinks.
    /// </summary>
    private sealed record VerificationLink(string Label, string Url);
}
