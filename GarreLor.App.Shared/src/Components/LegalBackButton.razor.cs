/*
 * Renders an icon-only back-arrow link whose target depends on the cascaded gate mode, so visitors
 * inside a coming-soon or maintenance gate go back to that gate page rather than to the legal
 * index. Styling comes from the CssClass parameter and the accessible name from AriaLabel, because
 * the arrow icon is hidden from assistive technology.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

public class LegalBackButton : ComponentBase
{
    // The consuming page styles the link through CssClass; the component
    // owns BEHAVIOR only: the fallback href and the accessible name.
    [CascadingParameter(Name = "OS:GateMode")]
    public GateMode? GateMode { get; set; }

    /// <summary>
    /// A missing cascaded value, or any mode other than ComingSoon and Maintenance, yields /legal.
    /// </summary>
    private string _href => GateMode switch
    {
        GarreLor.App.Shared.Services.GateMode.ComingSoon => "/coming-soon",
        GarreLor.App.Shared.Services.GateMode.Maintenance => "/maintenance",
        _ => "/legal"
    };

    [Parameter] public string CssClass { get; set; } = "legal-page__back-btn";

    /// <summary>
    /// Defaults to empty, so callers must pass a label for this icon-only link to have an
    /// accessible name.
    /// </summary>
    [Parameter] public string AriaLabel { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "href", _href);
        builder.AddAttribute(3, "aria-label", AriaLabel);
        builder.AddAttribute(4, "data-testid", "legal-back-link");
        builder.AddAttribute(5, "b-d7k9zjocx4");
        builder.AddMarkupContent(6, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-d7k9zjocx4><path d=\"M19 12H5M12 5l-7 7 7 7\" b-d7k9zjocx4></path></svg>");
        builder.CloseElement();
    }
}
