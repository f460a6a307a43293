/*
 * Renders a localized page of AI guidelines by hand-building the Blazor render tree instead of
 * using Razor markup. Local helper functions wrap the RenderTreeBuilder, and all of them share one
 * running sequence counter. Each opened element gets the fixed scope attribute, and the prebuilt
 * SVG icon strings carry the same attribute. All visible wording comes from the injected string
 * localizer through resource keys, some of them built from a prefix. The body then emits a header,
 * a core quote, a draft banner and three sections, and every Open must be matched by a Close in
 * the right nesting order.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.LegalPages;

[Route("/legal/ai")]
public class AiGuidelines : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element opened through Open. The same token is
    /// written into each icon markup constant, so raw markup and built elements carry matching
    /// attributes.
    /// </summary>
    private const string ScopeAttribute = "b-ismpbyfe8c";

    /// <summary>
    /// Raw HTML inserted with AddMarkupContent, so it is not escaped. Its trailing CRLF and spaces
    /// become literal whitespace in the output.
    /// </summary>
    private const string CoreIconMarkup =
        "<div class=\"ai-guidelines-page__core-icon\" aria-hidden=\"true\" b-ismpbyfe8c><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"32\" height=\"32\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ismpbyfe8c><path d=\"M20.84 4.61a5.5 5.5 0 0 0-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 0 0-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 0 0 0-7.78z\" b-ismpbyfe8c></path></svg></div>\r\n            ";

    private const string PersonIconMarkup =
        "<div class=\"ai-guidelines-page__principle-icon\" aria-hidden=\"true\" b-ismpbyfe8c><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ismpbyfe8c><path d=\"M20 21v-2a4 4 0 0 0-4-4H8a4 4 0 0 0-4 4v2\" b-ismpbyfe8c></path>\r\n                            <circle cx=\"12\" cy=\"7\" r=\"4\" b-ismpbyfe8c></circle></svg></div>\r\n                    ";

    private const string GroupIconMarkup =
        "<div class=\"ai-guidelines-page__principle-icon\" aria-hidden=\"true\" b-ismpbyfe8c><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ismpbyfe8c><path d=\"M17 21v-2a4 4 0 0 0-4-4H5a4 4 0 0 0-4 4v2\" b-ismpbyfe8c></path>\r\n                            <circle cx=\"9\" cy=\"7\" r=\"4\" b-ismpbyfe8c></circle>\r\n                            <path d=\"M23 21v-2a4 4 0 0 0-3-3.87\" b-ismpbyfe8c></path>\r\n                            <path d=\"M16 3.13a4 4 0 0 1 0 7.75\" b-ismpbyfe8c></path></svg></div>\r\n                    ";

    private const string PulseIconMarkup =
        "<div class=\"ai-guidelines-page__principle-icon\" aria-hidden=\"true\" b-ismpbyfe8c><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ismpbyfe8c><polyline points=\"22 12 18 12 15 21 9 3 6 12 2 12\" b-ismpbyfe8c></polyline></svg></div>\r\n                    ";

    private const string PenIconMarkup =
        "<div class=\"ai-guidelines-page__encouragement-icon\" aria-hidden=\"true\" b-ismpbyfe8c><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ismpbyfe8c><path d=\"M12 20h9\" b-ismpbyfe8c></path>\r\n                        <path d=\"M16.5 3.5a2.121 2.121 0 0 1 3 3L7 19l-4 1 1-4L16.5 3.5z\" b-ismpbyfe8c></path></svg></div>\r\n                ";

    private const string HeadphonesIconMarkup =
        "<div class=\"ai-guidelines-page__principle-icon\" aria-hidden=\"true\" b-ismpbyfe8c><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ismpbyfe8c><path d=\"M3 18v-6a9 9 0 0 1 18 0v6\" b-ismpbyfe8c></path>\r\n                            <path d=\"M21 19a2 2 0 0 1-2 2h-1a2 2 0 0 1-2-2v-3a2 2 0 0 1 2-2h3zM3 19a2 2 0 0 0 2 2h1a2 2 0 0 0 2-2v-3a2 2 0 0 0-2-2H3z\" b-ismpbyfe8c></path></svg></div>\r\n                    ";

    /// <summary>
    /// Set by the framework's injection before rendering; default! only silences the nullable
    /// warning.
    /// </summary>
    [Inject] private IStringLocalizer<AiGuidelinesResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are assigned at run time but still come out the same on every render,
        // because nothing here branches. A block that renders only sometimes would shift the
        // numbers of everything after it and disturb diffing.
        var seq = 0;

        // Each call uses one sequence number for the element, one per attribute and one for the
        // scope attribute. For example, Open("h2", id, class) uses four numbers.
        void Open(string element, params (string Name, string Value)[] attributes)
        {
            builder.OpenElement(seq++, element);
            foreach (var (name, value) in attributes)
            {
                builder.AddAttribute(seq++, name, value);
            }
            builder.AddAttribute(seq++, ScopeAttribute);
        }

        void Close() => builder.CloseElement();

        void Markup(string markup) => builder.AddMarkupContent(seq++, markup);

        // AddContent writes the localized value as escaped text, so any HTML in a resource string
        // appears literally.
        void Text(string key) => builder.AddContent(seq++, (string)L[key]);

        void Element(string element, string cssClass, string key)
        {
            Open(element, ("class", cssClass));
            Text(key);
            Close();
        }

        void Link(string href, string key)
        {
            Open("a", ("href", href));
            Text(key);
            Close();
        }

        // Leaves the section open after closing its h2, so the caller must close the section after
        // adding its body. The headingId serves as both the h2 id and the section's
        // aria-labelledby, which links them.
        void SectionStart(string headingId, string headingKey)
        {
            Open("section", ("class", "ai-guidelines-page__section"), ("aria-labelledby", headingId));
            Open("h2", ("id", headingId), ("class", "ai-guidelines-page__section-heading"));
            Text(headingKey);
            Close();
        }

        void PrincipleHeader(string iconMarkup, string titleKey)
        {
            Open("div", ("class", "ai-guidelines-page__principle-header"));
            Markup(iconMarkup);
            Element("h3", "ai-guidelines-page__principle-title", titleKey);
            Close();
        }

        // Builds keys from the prefix. For example, "HumanAuthenticity" gives
        // HumanAuthenticity_Title, HumanAuthenticity_Quote and HumanAuthenticity_Body. The
        // quotation marks come from markup, not from the resource, so translated quotes must not
        // include their own.
        void QuotedPrinciple(string iconMarkup, string keyPrefix)
        {
            Open("div", ("class", "ai-guidelines-page__principle"));
            PrincipleHeader(iconMarkup, keyPrefix + "_Title");
            Markup("\r\n                ");
            Open("div", ("class", "ai-guidelines-page__quote-block"));
            Open("p", ("class", "ai-guidelines-page__quote-text"));
            Markup("\r\n                        \"");
            Text(keyPrefix + "_Quote");
            Markup("\"\r\n                    ");
            Close();
            Close();
            Markup("\r\n                ");
            Element("p", "ai-guidelines-page__body-text", keyPrefix + "_Body");
            Close();
        }

        // Keys get no underscore before the suffix. For example, "Tts" gives
        // PracticalApplication_TtsTitle and PracticalApplication_TtsDesc, joined by an em dash.
        void ApplicationItem(string name)
        {
            Open("li");
            Open("strong");
            Text("PracticalApplication_" + name + "Title");
            Close();
            Markup(" — ");
            Text("PracticalApplication_" + name + "Desc");
            Close();
        }

        // PageTitle's child fragment runs with its own builder, so its content starts again at
        // sequence 0 and does not use the shared counter.
        builder.OpenComponent<PageTitle>(seq++);
        builder.AddAttribute(seq++, "ChildContent", (RenderFragment)(title => title.AddContent(0, (string)L["PageTitle"])));
        builder.CloseComponent();
        Markup("\r\n\r\n");

        // This outer page div stays open until the final Close at the end of the method.
        Open("div", ("class", "ai-guidelines-page"));

        Open("header", ("class", "ai-guidelines-page__header"));
        // These components are built directly with the builder, so they do not receive the scope
        // attribute that Open adds.
        builder.OpenComponent<LegalBackButton>(seq++);
        builder.AddComponentParameter(seq++, "CssClass", "ai-guidelines-page__back-btn");
        builder.AddComponentParameter(seq++, "AriaLabel", (string)L["BackToLegal"]);
        builder.CloseComponent();
        Markup("\r\n        ");
        Element("h1", "ai-guidelines-page__title", "Title");
        Close();
        Markup("\r\n\r\n    \r\n    ");

        // The role and aria-label sit on a wrapper div. The actual blockquote element is nested
        // two levels inside it.
        Open("div", ("class", "ai-guidelines-page__core-position"), ("role", "blockquote"), ("aria-label", (string)L["CorePositionLabel"]));
        Open("div", ("class", "ai-guidelines-page__core-position-inner"));
        Markup(CoreIconMarkup);
        Open("blockquote", ("class", "ai-guidelines-page__core-quote"));
        Markup("\r\n                \"");
        Text("CoreQuote");
        Markup("\"\r\n            ");
        Close();
        Close();
        Close();
        Markup("\r\n\r\n    ");

        builder.OpenComponent<LegalDraftBanner>(seq++);
        builder.CloseComponent();
        Markup("\r\n\r\n    ");

        // The content div stays open across all three sections and is closed by the second-to-last
        // Close.
        Open("div", ("class", "ai-guidelines-page__content"));

        SectionStart("principles-heading", "KeyPrinciples_Heading");
        Markup("\r\n\r\n            ");
        QuotedPrinciple(PersonIconMarkup, "HumanAuthenticity");
        Markup("\r\n\r\n            ");
        QuotedPrinciple(GroupIconMarkup, "CommunityIntegrity");
        Markup("\r\n\r\n            ");
        QuotedPrinciple(PulseIconMarkup, "ResponsibleAiUse");
        // Closes the section that SectionStart left open. Its h2 was already closed inside the
        // helper.
        Close();
        Markup("\r\n\r\n        \r\n        ");

        SectionStart("application-heading", "PracticalApplication_Heading");
        Markup("\r\n\r\n            ");
        Element("p", "ai-guidelines-page__body-text", "PracticalApplication_Intro");
        Markup("\r\n            ");
        Open("ul", ("class", "ai-guidelines-page__list"));
        // Five items, each reading a Title and a Desc key under the PracticalApplication_ prefix.
        ApplicationItem("Tts");
        Markup("\r\n                ");
        ApplicationItem("Cover");
        Markup("\r\n                ");
        ApplicationItem("Description");
        Markup("\r\n                ");
        ApplicationItem("Safety");
        Markup("\r\n                ");
        ApplicationItem("Optimisation");
        Close();
        Markup("\r\n\r\n            ");
        Element("p", "ai-guidelines-page__body-text", "PracticalApplication_Closing");
        Markup("\r\n\r\n            ");
        Open("div", ("class", "ai-guidelines-page__philosophy-block"));
        Open("p", ("class", "ai-guidelines-page__philosophy-text"));
        Markup("\r\n                    \"");
        Text("PhilosophyQuote");
        Markup("\"\r\n                ");
        Close();
        Close();
        Markup("\r\n\r\n            ");
        Open("div", ("class", "ai-guidelines-page__encouragement"));
        Markup(PenIconMarkup);
        Element("p", "ai-guidelines-page__encouragement-text", "Encouragement");
        Close();
        // Closes the application section. The two Closes before it closed the encouragement div
        // and its paragraph.
        Close();
        Markup("\r\n\r\n        \r\n        ");

        SectionStart("choices-heading", "YourChoices_Heading");
        Markup("\r\n\r\n            ");
        Element("p", "ai-guidelines-page__body-text", "YourChoices_OptOutBody");
        Markup("\r\n\r\n            ");
        // Builds the same structure as QuotedPrinciple by hand, but puts a body paragraph with
        // links where the quote block would go.
        Open("div", ("class", "ai-guidelines-page__principle"));
        PrincipleHeader(HeadphonesIconMarkup, "YourChoices_NarrationTitle");
        Markup("\r\n                ");
        // One sentence is split into five parts, Body, link, Mid, link and End, so the two links
        // can sit in the middle of it. Each translation must read correctly in that fixed order.
        Open("p", ("class", "ai-guidelines-page__body-text"));
        Text("YourChoices_NarrationBody");
        Markup("\r\n                    ");
        Link("/about/for-speakers", "YourChoices_ForSpeakersLink");
        Text("YourChoices_NarrationBodyMid");
        Link("/legal/speaker-terms", "YourChoices_SpeakerTermsLink");
        Text("YourChoices_NarrationBodyEnd");
        // Closes the paragraph, then the principle div, then the choices section.
        Close();
        Close();
        Close();

        // Closes the content div, then the outer page div, which ends the nesting opened above.
        Close();
        Close();
    }
}
