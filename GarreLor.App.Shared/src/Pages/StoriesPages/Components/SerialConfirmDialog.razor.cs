using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Pages.StoriesPages.Components;

/// <summary>
/// Confirmation modal for story part-management actions. Renders inside a native
/// <c>&lt;dialog&gt;</c> element shown and closed through the <c>garrelorDialog</c> interop.
/// The Cancel button and a backdrop click close the dialog and invoke the Cancel callback; the
/// Confirm button invokes the Confirm callback. Both buttons are ignored while busy.
/// </summary>
public partial class SerialConfirmDialog : ComponentBase, IAsyncDisposable
{
    private ElementReference _dialogRef;

    /// <summary>Whether the native modal is currently shown via garrelorDialog.show.</summary>
    private bool _modalOpen;

    /// <summary>Dialog title &mdash; e.g. "Mark as complete".</summary>
    [Parameter]
    public string Title { get; set; } = string.Empty;

    /// <summary>Dialog body message.</summary>
    [Parameter]
    public string Message { get; set; } = string.Empty;

    /// <summary>Confirm button caption.</summary>
    [Parameter]
    public string ConfirmText { get; set; } = string.Empty;

    /// <summary>Cancel button caption.</summary>
    [Parameter]
    public string CancelText { get; set; } = string.Empty;

    /// <summary>Visibility flag bound from the parent page &mdash; reconciled with the native modal state.</summary>
    [Parameter]
    public bool IsVisible { get; set; }

    /// <summary>When true, swaps the confirm button to <c>os-btn-danger</c> for destructive verbs.</summary>
    [Parameter]
    public bool IsDanger { get; set; }

    /// <summary>Disables both buttons while the parent's confirm task is in flight.</summary>
    [Parameter]
    public bool IsBusy { get; set; }

    /// <summary>Stable <c>data-testid</c> prefix forwarded by the parent.</summary>
    [Parameter]
    public string TestId { get; set; } = "serial-confirm-dialog";

    /// <summary>Invoked when the user presses the confirm button. Parent owns the API call.</summary>
    [Parameter]
    public EventCallback OnConfirm { get; set; }

    /// <summary>Invoked when the user presses Cancel or clicks the backdrop.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private ILogger<SerialConfirmDialog> Logger { get; set; } = null!;

    /// <summary>
    /// Reconciles <see cref="_modalOpen"/> with the <see cref="IsVisible"/> flag after every
    /// render: shows the native modal when it becomes visible and closes it when it is hidden.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (IsVisible && !_modalOpen)
        {
            try
            {
                // Runs on every render, so the open state is reconciled whenever IsVisible
                // changes; firstRender is not needed because _modalOpen starts false.
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                // Set only after show succeeds, so a failed show is retried on the next render
                // while IsVisible stays true.
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                // The failure is logged rather than thrown so a missing interop script does not
                // break the page; the dialog content still renders inline.
                Logger.LogWarning(ex, "SerialConfirmDialog: garrelorDialog.show interop failed.");
            }
        }
        else if (!IsVisible && _modalOpen)
        {
            // A parent that hides the dialog without a user cancel still gets the native modal
            // closed here.
            await CloseNativeAsync();
        }
    }

    /// <summary>
    /// Handles the native close event (e.g. Escape): marks the modal closed and invokes
    /// <see cref="OnCancel"/> while the dialog is still visible and not busy.
    /// </summary>
    private async Task HandleNativeClose()
    {
        // The browser has already closed the element, so the flag is cleared before anything else
        // to keep CloseNativeAsync from calling close again.
        _modalOpen = false;
        // A close caused by the parent hiding the dialog arrives with IsVisible false and must not
        // raise OnCancel a second time.
        if (IsVisible && !IsBusy)
        {
            await OnCancel.InvokeAsync();
        }
    }

    /// <summary>
    /// Clicks inside the content stop propagation, so a click that reaches here landed on the
    /// dialog element or its backdrop.
    /// </summary>
    private async Task HandleBackdropClick()
    {
        if (IsBusy)
        {
            return;
        }

        await HandleCancel();
    }

    private async Task HandleCancel()
    {
        if (IsBusy)
        {
            return;
        }

        // Closing first sets _modalOpen false, so the native close event that follows does not
        // invoke OnCancel again.
        await CloseNativeAsync();
        await OnCancel.InvokeAsync();
    }

    private async Task HandleConfirm()
    {
        if (IsBusy)
        {
            return;
        }

        // The dialog stays open on confirm; the parent hides it by clearing IsVisible once its
        // task finishes.
        await OnConfirm.InvokeAsync();
    }

    private async Task CloseNativeAsync()
    {
        if (!_modalOpen)
        {
            return;
        }

        try
        {
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
        }
        catch (JSException)
        {
        }

        // Cleared even when the interop call failed, so the component never keeps retrying a
        // close.
        _modalOpen = false;
    }

    /// <summary>
    /// Closes the native modal when the dialog is disposed while still open.
    /// No-op when the modal is not open.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (!_modalOpen)
        {
            return;
        }

        try
        {
            // Unlike the other calls, every exception is swallowed here because disposal must not
            // throw.
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
        }
        catch
        {
            // The JS runtime may already be gone during teardown.
        }
    }
}
