/*
 * Modal confirmation dialog that renders only while IsVisible is true and reports the user's
 * choice through OnConfirm and OnCancel. It never changes IsVisible itself, so the parent must
 * hide it in response. When RequireTypedConfirmation is non-empty, an input is bound to _typed,
 * and the confirm button stays disabled until that text matches exactly. OnParametersSet clears
 * the buffer whenever the parent hides the dialog, so each reopening starts with an empty field. A
 * click on the overlay counts as cancel, while clicks inside the panel are stopped before they
 * reach it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GarreLor.App.Shared.Components;

public class ConfirmDialog : ComponentBase
{
    /// <summary>
    /// Holds the current input text; it is updated on each keystroke and cleared while the dialog
    /// is hidden.
    /// </summary>
    private string _typed = string.Empty;

    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public string Title { get; set; } = string.Empty;
    [Parameter] public string Message { get; set; } = string.Empty;
    [Parameter] public string ConfirmText { get; set; } = string.Empty;
    [Parameter] public string CancelText { get; set; } = string.Empty;
    [Parameter] public EventCallback OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// When set, the dialog requires the user to type <see cref="RequireTypedConfirmation"/>
    /// exactly before the Confirm button activates.
    /// </summary>
    [Parameter] public string? RequireTypedConfirmation { get; set; }

    /// <summary>
    /// Optional helper line shown above the typed-confirmation input. Defaults to
    /// 'Type "&lt;value&gt;" to confirm'.
    /// </summary>
    [Parameter] public string? TypedConfirmationPrompt { get; set; }

    /// <summary>
    /// A null or empty requirement means there is no gate. Otherwise the comparison is ordinal and
    /// case-sensitive: with "DELETE" required, "delete" or "DELETE " keep the button disabled.
    /// </summary>
    private bool IsConfirmAllowed =>
        RequireTypedConfirmation is null
        || RequireTypedConfirmation.Length == 0
        || string.Equals(_typed, RequireTypedConfirmation, StringComparison.Ordinal);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Emitting nothing while hidden lets the parent keep the component mounted permanently.
        if (!IsVisible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "confirm-dialog-overlay");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-labelledby", "confirm-dialog-title");
        builder.AddAttribute(5, "aria-describedby", "confirm-dialog-message");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOverlayClick));

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "confirm-dialog");
        // Stops clicks inside the panel, including those on the buttons, from bubbling up to the
        // overlay handler, which would otherwise fire cancel.
        builder.AddEventStopPropagationAttribute(9, "onclick", true);

        builder.OpenElement(10, "h2");
        builder.AddAttribute(11, "class", "confirm-dialog__title");
        builder.AddAttribute(12, "id", "confirm-dialog-title");
        builder.AddContent(13, Title);
        builder.CloseElement();

        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "confirm-dialog__message");
        builder.AddAttribute(16, "id", "confirm-dialog-message");
        builder.AddContent(17, Message);
        builder.CloseElement();

        var required = RequireTypedConfirmation;
        if (required is { Length: > 0 })
        {
            builder.OpenElement(18, "label");
            builder.AddAttribute(19, "class", "confirm-dialog__typed-label");
            builder.AddAttribute(20, "for", "confirm-dialog-typed-input");
            // ?? replaces only null, so an empty prompt renders an empty label. With "DELETE" and
            // no prompt, the label reads Type "DELETE" to confirm.
            builder.AddContent(21, TypedConfirmationPrompt ?? "Type \"" + required + "\" to confirm");
            builder.CloseElement();

            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "id", "confirm-dialog-typed-input");
            builder.AddAttribute(24, "class", "confirm-dialog__typed-input");
            builder.AddAttribute(25, "type", "text");
            builder.AddAttribute(26, "autocomplete", "off");
            builder.AddAttribute(27, "spellcheck", "false");
            builder.AddAttribute(28, "data-testid", "confirm-dialog-typed-input");
            builder.AddAttribute(29, "value", BindConverter.FormatValue(_typed));
            // Binding on oninput rather than onchange means _typed, and with it the button's
            // disabled state, updates after every keystroke instead of on blur.
            builder.AddAttribute(30, "oninput", EventCallback.Factory.CreateBinder(this, value => _typed = value ?? string.Empty, _typed));
            // Tells the renderer that this handler updates the value attribute, so diffing keeps
            // the DOM value and _typed in step.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "confirm-dialog__actions");

        builder.OpenElement(33, "button");
        builder.AddAttribute(34, "class", "os-btn os-btn-outline confirm-dialog__cancel");
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
        builder.AddContent(36, CancelText);
        builder.CloseElement();

        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "class", "os-btn os-btn-primary confirm-dialog__confirm");
        builder.AddAttribute(39, "data-testid", "confirm-dialog-confirm");
        // Blazor omits the attribute for false and renders it for true.
        builder.AddAttribute(40, "disabled", !IsConfirmAllowed);
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleConfirm));
        builder.AddContent(42, ConfirmText);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // The reset is keyed to the parent hiding the dialog, because visibility is owned by the
        // parent.
        if (!IsVisible)
        {
            _typed = string.Empty;
        }
    }

    private async Task HandleOverlayClick() => await OnCancel.InvokeAsync();
    private async Task HandleCancel() => await OnCancel.InvokeAsync();
    private async Task HandleConfirm()
    {
        // Repeating the gate here means OnConfirm fires only on a matching text, whatever the
        // DOM's disabled state.
        if (!IsConfirmAllowed)
        {
            return;
        }
        await OnConfirm.InvokeAsync();
    }
}
