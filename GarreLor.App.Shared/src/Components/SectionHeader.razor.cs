/*
 * Renders a section heading as a div holding an h2 with Title, followed by at most one control. A
 * non-empty SeeAllHref makes that control a link. Otherwise a non-empty ActionText makes it a
 * button, and HandleAction relays its clicks to OnAction.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GarreLor.App.Shared.Components;

public class SectionHeader : ComponentBase
{
    /// <summary>
    /// Added without a value to every element this component renders.
    /// </summary>
    private const string ScopeAttribute = "b-rsk5b793tl";

    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string ActionText { get; set; } = string.Empty;

    [Parameter]
    public EventCallback OnAction { get; set; }

    [Parameter]
    public string? SeeAllHref { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "section-header section-header--v2");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "section-header__title");
        builder.AddAttribute(5, ScopeAttribute);
        builder.AddContent(6, Title);
        builder.CloseElement();

        // The link takes priority: when SeeAllHref and ActionText are both set, only the link
        // renders, labelled with ActionText, and OnAction is never raised.
        if (!string.IsNullOrEmpty(SeeAllHref))
        {
            // Each call site has its own fixed sequence number, and the two branches use different
            // numbers, so the diff treats a switch from link to button as different elements.
            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "class", "section-header__see-all os-btn os-btn-ghost os-btn-sm");
            builder.AddAttribute(9, "href", SeeAllHref);
            builder.AddAttribute(10, ScopeAttribute);
            builder.AddContent(11, ActionText);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(ActionText))
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "section-header__action os-btn os-btn-ghost os-btn-sm");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAction));
            builder.AddAttribute(16, ScopeAttribute);
            builder.AddContent(17, ActionText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Adapts the button's mouse click to the parameterless OnAction callback.
    /// </summary>
    private async Task HandleAction()
    {
        await OnAction.InvokeAsync();
    }
}
