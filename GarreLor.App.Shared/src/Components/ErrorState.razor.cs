/*
 * Renders an alert block for load failures with a title, an optional description and an optional
 * retry button. The title and button label fall back to localized defaults only when the caller
 * passes null, and the button appears only when the parent wires OnRetry.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Standardised failure-to-load state paired with
/// <see cref="EmptyState"/>. Renders a title (with a localized default),
/// an optional description, and a retry button when a
/// <see cref="OnRetry"/> callback is supplied.
/// </summary>
public class ErrorState : ComponentBase
{
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public EventCallback OnRetry { get; set; }
    [Parameter] public string? RetryLabel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "error-state");
        // role alert makes assistive technology announce the block as soon as it is inserted.
        builder.AddAttribute(2, "role", "alert");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "error-state__title");
        // ?? covers only null, so an empty Title renders an empty span instead of the default.
        builder.AddContent(5, Title ?? L["ErrorState_DefaultTitle"].Value);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(Description))
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "error-state__description");
            builder.AddContent(8, Description);
            builder.CloseElement();
        }

        // HasDelegate is false for a default EventCallback, so no button renders unless a handler
        // is bound.
        if (OnRetry.HasDelegate)
        {
            builder.OpenElement(9, "button");
            // type button keeps a click from submitting an enclosing form.
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "error-state__retry os-btn os-btn-primary");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetry));
            builder.AddContent(13, RetryLabel ?? L["ErrorState_Retry"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
