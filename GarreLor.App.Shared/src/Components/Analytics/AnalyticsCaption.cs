using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Components.Analytics;

/// <summary>
/// Caption / alt-text under an analytics chart — the
/// “every chart has a caption and alt text” rule from the Figma Accessible→Analytics spec.
/// </summary>
public class AnalyticsCaption : ComponentBase
{
    [Parameter, EditorRequired]
    public string Text { get; set; }

    [Parameter]
    public string? TestId { get; set; }

    /// <summary>
    /// Sequence numbers 0–4 must stay fixed and in order so Blazor can diff renders correctly.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "p");
        __builder.AddAttribute(1, "class", "analytics-caption");
        // A null TestId omits the attribute instead of rendering an empty one.
        __builder.AddAttribute(2, "data-testid", TestId);
        // Scoped-CSS attribute; it must match the stylesheet's scope identifier or the caption
        // styles stop applying.
        __builder.AddAttribute(3, "b-mozb5v2lxb");
        __builder.AddContent(4, Text);
        __builder.CloseElement();
    }
}
