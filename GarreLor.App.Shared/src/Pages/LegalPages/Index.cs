/*
 * Builds the /legal landing page by hand on a RenderTreeBuilder. It first renders an OpenGraphTags
 * component whose JSON-LD comes from SchemaOrgBuilder and the link list, then a wrapper div
 * holding a PageHero and a nav grid of card links. Each card is drawn by RenderCard from a
 * LegalCard record: its title and description keys are resolved through the injected localizer,
 * and its SVG fragment is wrapped by IconMarkup. The link list and the card list are rebuilt on
 * each access, so localized text and the marketplace policy are read again on every render. The
 * two lists name the same sixteen routes in the same order and must be edited together.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages
{
    /// <summary>
    /// Landing page for the Legal area. Renders a card grid linking to all
    /// legal documents, each card with an icon, a title and a description.
    /// Also emits Open Graph tags and a JSON-LD document listing the legal pages.
    /// </summary>
    [Microsoft.AspNetCore.Components.Route("/legal")]
    public class Index : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Bare attribute added to every element this component renders. The same literal is also
        /// written inside each raw SVG string below, so changing it here alone would make the
        /// markup and the builder-made elements disagree.
        /// </summary>
        private const string ScopeAttribute = "b-vyu63vxham";

        /// <summary>
        /// Trailing arrow appended to every card as raw markup. It is 18px with a 2.5 stroke and is
        /// hidden from assistive technology because the card's aria-label already describes the
        /// link.
        /// </summary>
        private const string ChevronMarkup =
            "<svg class=\"legal-index-v2__card-chevron\" xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-vyu63vxham>" +
            "<path d=\"M9 18l6-6-6-6\" b-vyu63vxham></path></svg>";

        /// <summary>
        /// Shield outline shared by five icons: the general privacy card alone, and the member,
        /// writer, speaker privacy and youth-protection cards with an overlay appended after it.
        /// </summary>
        private const string ShieldPath = "<path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\" b-vyu63vxham></path>";

        [Inject]
        private IMarketplacePaymentPolicy Marketplace { get; set; }

        [Inject]
        private IStringLocalizer<LegalResource> L { get; set; }

        [Inject]
        private IShareUrlService ShareUrls { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Picks the speaker-terms description key from the payment policy. When
        /// AllowMarketplacePayment is false, the "_NoMarketplace" variant is shown instead. Because
        /// Cards reads this on each render, a policy change shows up on the next render.
        /// </summary>
        private string SpeakerTermsDescKey =>
            Marketplace.AllowMarketplacePayment ? "Legal_SpeakerTermsDesc" : "Legal_SpeakerTermsDesc_NoMarketplace";

        /// <summary>
        /// Title and route pairs passed to SchemaOrgBuilder for the JSON-LD. Titles reuse the
        /// cards' title keys, but descriptions are not included. The collection expression builds a
        /// fresh list on every access.
        /// </summary>
        private IReadOnlyList<GarreLor.App.Shared.Services.SchemaOrgBuilder.LegalDocumentLink> _legalDocumentLinks =>
        [
            new(L["Legal_CommunityRulesTitle"], "/legal/community-rules"),
            new(L["Legal_MemberTermsTitle"], "/legal/member-terms"),
            new(L["Legal_WriterTermsTitle"], "/legal/writer-terms"),
            new(L["Legal_SpeakerTermsTitle"], "/legal/speaker-terms"),
            new(L["Legal_PrivacyTitle"], "/legal/privacy"),
            new(L["Legal_WebsitePrivacyTitle"], "/legal/privacy/website"),
            new(L["Legal_MemberPrivacyTitle"], "/legal/privacy/members"),
            new(L["Legal_WriterPrivacyTitle"], "/legal/privacy/writers"),
            new(L["Legal_SpeakerPrivacyTitle"], "/legal/privacy/speakers"),
            new(L["Legal_NoticeTitle"], "/legal/notice"),
            new(L["Legal_YouthProtectionTitle"], "/legal/youth-protection"),
            new(L["Legal_AiTitle"], "/legal/ai"),
            new(L["Legal_RevenueShareTitle"], "/legal/revenue-share"),
            new(L["Legal_ContestsTitle"], "/legal/contests"),
            new(L["Legal_OpenSourceTitle"], "/legal/open-source"),
            new(L["Legal_DeleteAccountTitle"], "/legal/delete-account")
        ];

        /// <summary>
        /// Card definitions in display order: route, title key, description key and the inner SVG
        /// elements of the icon. Only keys are stored here; RenderCard resolves them through L at
        /// render time.
        /// </summary>
        private IReadOnlyList<LegalCard> Cards =>
        [
            new("/legal/community-rules", "Legal_CommunityRulesTitle", "Legal_CommunityRulesDesc",
                "<path d=\"M17 21v-2a4 4 0 0 0-4-4H5a4 4 0 0 0-4 4v2\" b-vyu63vxham></path>" +
                "<circle cx=\"9\" cy=\"7\" r=\"4\" b-vyu63vxham></circle>" +
                "<path d=\"M23 21v-2a4 4 0 0 0-3-3.87\" b-vyu63vxham></path>" +
                "<path d=\"M16 3.13a4 4 0 0 1 0 7.75\" b-vyu63vxham></path>"),
            new("/legal/member-terms", "Legal_MemberTermsTitle", "Legal_MemberTermsDesc",
                "<path d=\"M12 3H5a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\" b-vyu63vxham></path>" +
                "<path d=\"M14 2.6 21.4 10 12 19H5v-7z\" b-vyu63vxham></path>"),
            new("/legal/writer-terms", "Legal_WriterTermsTitle", "Legal_WriterTermsDesc",
                "<path d=\"M11 4H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\" b-vyu63vxham></path>" +
                "<path d=\"M18.5 2.5a2.121 2.121 0 0 1 3 3L12 15l-4 1 1-4 9.5-9.5z\" b-vyu63vxham></path>"),
            new("/legal/speaker-terms", "Legal_SpeakerTermsTitle", SpeakerTermsDescKey,
                "<rect x=\"9\" y=\"2\" width=\"6\" height=\"11\" rx=\"3\" b-vyu63vxham></rect>" +
                "<path d=\"M5 10a7 7 0 0 0 14 0\" b-vyu63vxham></path>" +
                "<line x1=\"12\" y1=\"17\" x2=\"12\" y2=\"21\" b-vyu63vxham></line>" +
                "<line x1=\"8\" y1=\"21\" x2=\"16\" y2=\"21\" b-vyu63vxham></line>"),
            new("/legal/privacy", "Legal_PrivacyTitle", "Legal_PrivacyDesc",
                ShieldPath),
            new("/legal/privacy/website", "Legal_WebsitePrivacyTitle", "Legal_WebsitePrivacyDesc",
                "<circle cx=\"12\" cy=\"12\" r=\"10\" b-vyu63vxham></circle>" +
                "<line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\" b-vyu63vxham></line>" +
                "<path d=\"M12 2a15.3 15.3 0 0 1 4 10 15.3 15.3 0 0 1-4 10 15.3 15.3 0 0 1-4-10 15.3 15.3 0 0 1 4-10z\" b-vyu63vxham></path>"),
            new("/legal/privacy/members", "Legal_MemberPrivacyTitle", "Legal_MemberPrivacyDesc",
                ShieldPath +
                "<circle cx=\"12\" cy=\"10\" r=\"2.2\" b-vyu63vxham></circle>" +
                "<path d=\"M8.5 15.5a3.5 3.5 0 0 1 7 0\" b-vyu63vxham></path>"),
            new("/legal/privacy/writers", "Legal_WriterPrivacyTitle", "Legal_WriterPrivacyDesc",
                ShieldPath +
                "<path d=\"M14.5 8.5a1.6 1.6 0 0 1 2.2 2.2L11 16.5l-2.8.6.6-2.8 5.7-5.8z\" b-vyu63vxham></path>"),
            new("/legal/privacy/speakers", "Legal_SpeakerPrivacyTitle", "Legal_SpeakerPrivacyDesc",
                ShieldPath +
                "<rect x=\"10\" y=\"7\" width=\"4\" height=\"7\" rx=\"2\" b-vyu63vxham></rect>" +
                "<path d=\"M8.5 11a3.5 3.5 0 0 0 7 0\" b-vyu63vxham></path>"),
            new("/legal/notice", "Legal_NoticeTitle", "Legal_NoticeDesc",
                "<path d=\"M3 9l9-7 9 7v11a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2z\" b-vyu63vxham></path>" +
                "<polyline points=\"9 22 9 12 15 12 15 22\" b-vyu63vxham></polyline>"),
            new("/legal/youth-protection", "Legal_YouthProtectionTitle", "Legal_YouthProtectionDesc",
                ShieldPath +
                "<path d=\"M9 12l2 2 4-4\" b-vyu63vxham></path>"),
            new("/legal/ai", "Legal_AiTitle", "Legal_AiDesc",
                "<rect x=\"4\" y=\"4\" width=\"16\" height=\"16\" rx=\"2\" b-vyu63vxham></rect>" +
                "<rect x=\"9\" y=\"9\" width=\"6\" height=\"6\" b-vyu63vxham></rect>" +
                "<line x1=\"9\" y1=\"2\" x2=\"9\" y2=\"4\" b-vyu63vxham></line>" +
                "<line x1=\"15\" y1=\"2\" x2=\"15\" y2=\"4\" b-vyu63vxham></line>" +
                "<line x1=\"9\" y1=\"20\" x2=\"9\" y2=\"22\" b-vyu63vxham></line>" +
                "<line x1=\"15\" y1=\"20\" x2=\"15\" y2=\"22\" b-vyu63vxham></line>" +
                "<line x1=\"20\" y1=\"9\" x2=\"22\" y2=\"9\" b-vyu63vxham></line>" +
                "<line x1=\"20\" y1=\"14\" x2=\"22\" y2=\"14\" b-vyu63vxham></line>" +
                "<line x1=\"2\" y1=\"9\" x2=\"4\" y2=\"9\" b-vyu63vxham></line>" +
                "<line x1=\"2\" y1=\"14\" x2=\"4\" y2=\"14\" b-vyu63vxham></line>"),
            new("/legal/revenue-share", "Legal_RevenueShareTitle", "Legal_RevenueShareDesc",
                "<line x1=\"12\" y1=\"1\" x2=\"12\" y2=\"23\" b-vyu63vxham></line>" +
                "<path d=\"M17 5H9.5a3.5 3.5 0 0 0 0 7h5a3.5 3.5 0 0 1 0 7H6\" b-vyu63vxham></path>"),
            new("/legal/contests", "Legal_ContestsTitle", "Legal_ContestsDesc",
                "<path d=\"M8 21h8M12 17v4\" b-vyu63vxham></path>" +
                "<path d=\"M17 4h3a1 1 0 0 1 1 1v3a4 4 0 0 1-4 4M7 4H4a1 1 0 0 0-1 1v3a4 4 0 0 0 4 4\" b-vyu63vxham></path>" +
                "<path d=\"M17 4H7v6a5 5 0 0 0 10 0V4z\" b-vyu63vxham></path>"),
            new("/legal/open-source", "Legal_OpenSourceTitle", "Legal_OpenSourceDesc",
                "<polyline points=\"16 18 22 12 16 6\" b-vyu63vxham></polyline>" +
                "<polyline points=\"8 6 2 12 8 18\" b-vyu63vxham></polyline>"),
            new("/legal/delete-account", "Legal_DeleteAccountTitle", "Legal_DeleteAccountDesc",
                "<path d=\"M16 21v-2a4 4 0 0 0-4-4H5a4 4 0 0 0-4 4v2\" b-vyu63vxham></path>" +
                "<circle cx=\"8.5\" cy=\"7\" r=\"4\" b-vyu63vxham></circle>" +
                "<line x1=\"18\" y1=\"8\" x2=\"23\" y2=\"13\" b-vyu63vxham></line>" +
                "<line x1=\"23\" y1=\"8\" x2=\"18\" y2=\"13\" b-vyu63vxham></line>")
        ];

        /// <summary>
        /// Sequence numbers 0–15 are fixed literals, one per call site, so the renderer's diff can
        /// match frames between renders. They must stay constants rather than computed values.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<OpenGraphTags>(0);
            builder.AddComponentParameter(1, "Title", (string)L["Legal_MetaTitle"]);
            builder.AddComponentParameter(2, "Description", (string)L["Legal_MetaDescription"]);
            builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/legal"));
            // Builds the structured-data document from the same localized link list, with
            // ShareUrls passed along to the builder.
            builder.AddComponentParameter(4, "JsonLdDocument", SchemaOrgBuilder.BuildLegalDocument(_legalDocumentLinks, ShareUrls));
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "legal-index-v2");
            builder.AddAttribute(7, "data-testid", "legal-index-page");
            // The wrapper and nav get the scope attribute as a bare attribute with no value, like
            // every other element here.
            builder.AddAttribute(8, ScopeAttribute);

            builder.OpenComponent<PageHero>(9);
            builder.AddComponentParameter(10, "Title", (string)L["Legal_Title"]);
            builder.AddComponentParameter(11, "Description", (string)L["Legal_Subtitle"]);
            builder.CloseComponent();

            builder.OpenElement(12, "nav");
            builder.AddAttribute(13, "class", "legal-index-v2__grid");
            // The aria-label is a fixed English string and is not localized, unlike the visible
            // text.
            builder.AddAttribute(14, "aria-label", "Legal pages");
            builder.AddAttribute(15, ScopeAttribute);

            // Calls RenderCard once per card in list order. RenderCard reuses the same sequence
            // numbers 20–38 on every call, which is valid because those numbers identify the code
            // location, not the iteration.
            foreach (var card in Cards)
            {
                RenderCard(builder, card);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one anchor: the icon, a body div with a title span and a description span, then
        /// the chevron. Both localized strings are looked up once and reused for the aria-label and
        /// the visible spans.
        /// </summary>
        private void RenderCard(RenderTreeBuilder builder, LegalCard card)
        {
            var title = (string)L[card.TitleKey];
            var description = (string)L[card.DescriptionKey];

            // Uses a plain href, so navigation goes through normal link handling rather than
            // NavigationManager.
            builder.OpenElement(20, "a");
            builder.AddAttribute(21, "class", "legal-index-v2__card");
            builder.AddAttribute(22, "href", card.Href);
            builder.AddAttribute(23, "data-testid", "legal-index-card");
            // Joins the title and description with an em dash. For example, the title "Privacy"
            // and the description "How we handle data" give "Privacy — How we handle data".
            builder.AddAttribute(24, "aria-label", title + " — " + description);
            builder.AddAttribute(25, ScopeAttribute);

            // Icon and chevron are inserted as raw markup built only from the constant strings in
            // this class. The title and description go through AddContent, which HTML-encodes
            // them.
            builder.AddMarkupContent(26, IconMarkup(card.IconContent));

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "legal-index-v2__card-body");
            builder.AddAttribute(29, ScopeAttribute);

            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "legal-index-v2__card-title");
            builder.AddAttribute(32, ScopeAttribute);
            builder.AddContent(33, title);
            builder.CloseElement();

            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "legal-index-v2__card-description");
            builder.AddAttribute(36, ScopeAttribute);
            builder.AddContent(37, description);
            builder.CloseElement();

            // Closes the card-body div; the chevron is added after it, so it sits as a sibling of
            // the body inside the anchor.
            builder.CloseElement();

            builder.AddMarkupContent(38, ChevronMarkup);
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps an icon's inner elements in a 28×28 SVG whose viewBox is 24×24, with a 1.75 stroke
        /// drawn in currentColor. The outer div is aria-hidden, so the icon never adds to the
        /// accessible name.
        /// </summary>
        private static string IconMarkup(string content) =>
            "<div class=\"legal-index-v2__card-icon\" aria-hidden=\"true\" b-vyu63vxham>" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-vyu63vxham>" +
            content +
            "</svg></div>";

        /// <summary>
        /// Immutable card definition. IconContent holds only the child elements of the SVG;
        /// IconMarkup adds the svg element and the wrapping div around it.
        /// </summary>
        private sealed record LegalCard(string Href, string TitleKey, string DescriptionKey, string IconContent);
    }
}
