/*
 * Shows a proposed field change inside a native dialog element and reports the user's choice
 * through OnConfirm or OnCancel. The dialog element is always rendered, but its content appears
 * only while IsVisible is true. After each render, OnAfterRenderAsync compares IsVisible with
 * _modalOpen and calls the garrelorDialog.show or garrelorDialog.close JavaScript function to
 * bring the browser dialog in line. A native close while still visible counts as a cancel.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components.Assistant;

/// <summary>
/// Before/after confirmation popup shown when the assistant proposes a field
/// change. The user must explicitly accept to apply the change.
/// <para>
/// Driven by the component's own <see cref="IsVisible"/> parameter (owned and
/// driven by <c>AssistantRouteState</c>), NOT driven directly by the
/// <c>AssistantState.PendingChange</c> framework parameter. The modal
/// opens/closes in <see cref="OnAfterRenderAsync"/> once <c>IsVisible</c> flips
/// AND the markup has actually rendered.
/// </para>
/// </summary>
public class AssistantConfirmDialog : ComponentBase, IAsyncDisposable
{
    [Inject] private IStringLocalizer<AssistantResource> L { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ILogger<AssistantConfirmDialog> Logger { get; set; } = null!;

    /// <summary>
    /// Whether the confirmation popup is shown. Owned and driven by
    /// <c>AssistantRouteState</c>.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }

    /// <summary>Translated label for the field being changed.</summary>
    [Parameter] public string FieldLabel { get; set; } = string.Empty;

    /// <summary>Current (old) value shown to the user.</summary>
    [Parameter] public string OldValue { get; set; } = string.Empty;

    /// <summary>Proposed (new) value shown to the user.</summary>
    [Parameter] public string NewValue { get; set; } = string.Empty;

    [Parameter] public EventCallback OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    // Native <dialog> element.
    private ElementReference _dialogRef;
    /// <summary>
    /// True only after a show call has succeeded. A failed show leaves it false, so the next render
    /// retries.
    /// </summary>
    private bool _modalOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The dialog element stays in the tree even while hidden, so _dialogRef is captured before
        // the first show call needs it.
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "assistant-confirm-native");
        builder.AddAttribute(2, "aria-labelledby", "assistant-confirm-title");
        builder.AddAttribute(3, "aria-describedby", "assistant-confirm-body");
        builder.AddAttribute(4, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        builder.AddElementReferenceCapture(6, value => _dialogRef = value);

        if (IsVisible)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "assistant-confirm");
            builder.AddAttribute(9, "data-testid", "assistant-confirm");
            // Clicks inside the content panel stop here and don't bubble up to the dialog element
            // or its ancestors.
            builder.AddEventStopPropagationAttribute(10, "onclick", true);

            builder.OpenElement(12, "h2");
            builder.AddAttribute(13, "class", "assistant-confirm__title");
            builder.AddAttribute(14, "id", "assistant-confirm-title");
            builder.AddContent(16, L["ConfirmChangeTitle"].Value);
            builder.CloseElement();

            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "assistant-confirm__body");
            builder.AddAttribute(20, "id", "assistant-confirm-body");
            // The localized body takes three format arguments in the order field label, old value,
            // new value. The result is added as text, so the values are HTML-encoded.
            builder.AddContent(22, L["ConfirmChangeBody", FieldLabel, OldValue, NewValue].Value);
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "assistant-confirm__actions");

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "class", "os-btn os-btn-outline assistant-confirm__cancel");
            builder.AddAttribute(30, "data-testid", "assistant-confirm-cancel");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.AddContent(33, L["Cancel"].Value);
            builder.CloseElement();

            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "os-btn os-btn-primary assistant-confirm__accept");
            builder.AddAttribute(38, "data-testid", "assistant-confirm-accept");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleConfirm));
            builder.AddContent(41, L["Confirm"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs after every render, not just the first, because IsVisible can flip on any parameter
    /// update. Only mismatched states act: IsVisible true with _modalOpen false shows the dialog,
    /// IsVisible false with _modalOpen true closes it, and matching states do nothing.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (IsVisible && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                // The failure is logged rather than thrown, and _modalOpen stays false, so the
                // next render tries to show again.
                Logger.LogWarning(ex, "AssistantConfirmDialog: garrelorDialog.show interop failed.");
            }
        }
        else if (!IsVisible && _modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch (JSException)
            {
                // best-effort.
            }
            // Reset even when close failed, so a failing close call isn't repeated on every later
            // render.
            _modalOpen = false;
        }
    }

    /// <summary>
    /// Both buttons only raise the owner's callbacks. The dialog closes when the owner sets
    /// IsVisible to false and the next render runs.
    /// </summary>
    private async Task HandleConfirm() => await OnConfirm.InvokeAsync();
    private async Task HandleCancel() => await OnCancel.InvokeAsync();

    private async Task HandleNativeClose()
    {
        // Cleared first so the next render doesn't call close on a dialog the browser has already
        // closed. OnCancel fires only while IsVisible is still true, so a close that follows
        // IsVisible going false raises no cancel.
        _modalOpen = false;
        if (IsVisible)
            await OnCancel.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Closes the browser dialog only if it is still open. Any exception here is swallowed so
        // disposal can't fail.
        if (_modalOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef); }
            catch { /* disposal-time only */ }
        }
    }
}
