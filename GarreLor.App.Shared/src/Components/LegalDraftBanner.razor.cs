/*
 * Renders a note-role banner containing a decorative document icon and one localized draft-banner
 * string. It takes no parameters, so every instance renders the same markup, with only the text
 * varying by the current culture.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

public class LegalDraftBanner : ComponentBase
{
    private const string Scope = "b-jgwgp7hbdx";

    [Inject] private IStringLocalizer<LegalResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "legal-draft-banner");
        builder.AddAttribute(2, "data-testid", "legal-draft-banner");
        builder.AddAttribute(3, "role", "note");
        builder.AddAttribute(4, Scope);
        // The icon is aria-hidden, so assistive technology announces the banner through the text
        // span alone.
        builder.AddMarkupContent(5, "<svg class=\"legal-draft-banner__icon\" xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-jgwgp7hbdx><path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\" b-jgwgp7hbdx></path>\r\n        <polyline points=\"14 2 14 8 20 8\" b-jgwgp7hbdx></polyline>\r\n        <line x1=\"12\" y1=\"18\" x2=\"12\" y2=\"12\" b-jgwgp7hbdx></line>\r\n        <line x1=\"12\" y1=\"9\" x2=\"12.01\" y2=\"9\" b-jgwgp7hbdx></line></svg>\r\n    ");

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "legal-draft-banner__text");
        builder.AddAttribute(8, Scope);
        // The text is looked up from LegalResource on each render, so it follows the current UI
        // culture.
        builder.AddContent(9, L["Legal_DraftBanner_Text"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }
}
