/*
 * Renders Total dots marking ActiveIndex as the active, selected tab, with localized one-based
 * labels; it is display only, with no click handling. A Total of zero or less renders an empty
 * container, and an ActiveIndex outside the range marks no dot.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

public class PageDots : ComponentBase
{
    [Parameter, EditorRequired] public int Total { get; set; }
    [Parameter] public int ActiveIndex { get; set; }
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "page-dots");
        __builder.AddAttribute(2, "role", "tablist");
        // ActiveIndex is zero-based; with ActiveIndex 2 and Total 5 the format arguments are 3 and
        // 5.
        __builder.AddAttribute(3, "aria-label", L["Component_SlideIndicator", ActiveIndex + 1, Total]);
        for (int i = 0; i < Total; i++)
        {
            int index = i;
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "dot " + (index == ActiveIndex ? "dot--active" : ""));
            __builder.AddAttribute(6, "role", "tab");
            // bool.ToString gives "True" or "False"; it is lowercased to the "true" or "false"
            // that ARIA expects.
            __builder.AddAttribute(7, "aria-selected", (index == ActiveIndex).ToString().ToLowerInvariant());
            __builder.AddAttribute(8, "aria-label", L["Component_SlideIndicator", index + 1, Total]);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
