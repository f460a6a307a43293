using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Standardised 'there is nothing here' state. Composes an optional
/// illustration (via the named <see cref="Art"/> fragment so hosts can
/// pass their own illustration component), a short title, an optional
/// one-line description, and an optional action slot.
/// </summary>
public class EmptyState : ComponentBase
{
    /// <summary>
    /// Rendered always, even when empty, since the title span has no condition.
    /// </summary>
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;
    [Parameter] public string? Description { get; set; }
    [Parameter] public RenderFragment? Art { get; set; }
    [Parameter] public RenderFragment? Action { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "empty-state");
        // role status lets screen readers announce the state politely when it appears.
        builder.AddAttribute(2, "role", "status");

        // Each optional slot is skipped entirely when absent, so no empty wrapper takes up layout
        // space.
        if (Art is not null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "empty-state__art");
            // The art wrapper is hidden from assistive tech; the title and description carry the
            // meaning.
            builder.AddAttribute(5, "aria-hidden", "true");
            builder.AddContent(6, Art);
            builder.CloseElement();
        }

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "empty-state__title");
        builder.AddContent(9, Title);
        builder.CloseElement();

        // An empty description is treated like null and renders no element.
        if (!string.IsNullOrEmpty(Description))
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "empty-state__description");
            builder.AddContent(12, Description);
            builder.CloseElement();
        }

        if (Action is not null)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "empty-state__action");
            builder.AddContent(15, Action);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
