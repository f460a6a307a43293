/*
 * Renders a native dialog element whose content is built only while IsVisible is true: a localized
 * title, a body containing NoticeDate formatted for the current UI culture, and back and continue
 * buttons. The browser modal is opened and closed through the JS interop functions
 * garrelorDialog.show and garrelorDialog.close. The _modalOpen flag records whether the modal is
 * believed open, so each show or close call is made once per change of IsVisible. The back button,
 * backdrop clicks and the native close event end in OnClosed, while continue closes the modal and
 * raises OnConfirmed.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.SubscriptionPages.Components;

public class AuthorTerminationNoticeDialog : ComponentBase, IAsyncDisposable
{
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public DateOnly NoticeDate { get; set; }
    [Parameter] public EventCallback OnConfirmed { get; set; }
    [Parameter] public EventCallback OnClosed { get; set; }

    [Inject] private IStringLocalizer<SubscriptionResource> L { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ILogger<AuthorTerminationNoticeDialog> Logger { get; set; } = null!;

    private ElementReference _dialogRef;
    /// <summary>
    /// Set only after a successful show call and cleared on every close path, so renders that leave
    /// IsVisible unchanged make no interop calls.
    /// </summary>
    private bool _modalOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The dialog element is always emitted, even when hidden, so _dialogRef is captured before
        // the first show call; only its children depend on IsVisible.
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "author-termination-notice-dialog-native");
        builder.AddAttribute(2, "aria-labelledby", "author-termination-notice-dialog-title");
        builder.AddAttribute(3, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        builder.AddElementReferenceCapture(5, value => _dialogRef = value);

        if (IsVisible)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "author-termination-notice-dialog");
            // Stopping propagation here keeps clicks inside the content panel from reaching the
            // dialog's onclick, so only clicks on the dialog element itself count as backdrop
            // clicks.
            builder.AddEventStopPropagationAttribute(8, "onclick", true);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "author-termination-notice-dialog__header");
            builder.OpenElement(11, "h2");
            builder.AddAttribute(12, "class", "author-termination-notice-dialog__title");
            builder.AddAttribute(13, "id", "author-termination-notice-dialog-title");
            builder.AddContent(14, L["Subscription_TerminationDialogTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "author-termination-notice-dialog__body");
            // The date is passed as a format argument to the localized string, using the culture's
            // short date pattern.
            builder.AddContent(17, L["Subscription_TerminationDialogBody", NoticeDate.ToString("d", CultureInfo.CurrentUICulture)].Value);
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "author-termination-notice-dialog__actions");

            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "os-btn os-btn-outline");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogInvokeAsync));
            builder.AddAttribute(24, "data-testid", "author-termination-back");
            builder.AddContent(25, L["Subscription_TerminationDialogBack"].Value);
            builder.CloseElement();

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "os-btn os-btn-primary");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
            builder.AddAttribute(30, "data-testid", "author-termination-continue");
            builder.AddContent(31, L["Subscription_TerminationDialogContinue"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render, not just the first. If show throws a JSException, _modalOpen
        // stays false and the next render tries again.
        if (IsVisible && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "AuthorTerminationNoticeDialog: garrelorDialog.show interop failed.");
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
            }

            // Cleared even when the close call failed, so a later show is not skipped.
            _modalOpen = false;
        }
    }

    private async Task HandleNativeClose()
    {
        // Clearing the flag first stops CloseDialogAsync and DisposeAsync from calling close
        // again. OnClosed is raised only while the parent still has IsVisible set.
        _modalOpen = false;
        if (IsVisible)
            await OnClosed.InvokeAsync();
    }

    private async Task HandleBackdropClick()
    {
        await CloseDialogInvokeAsync();
    }

    private async Task CloseDialogInvokeAsync()
    {
        // Closing before notifying clears _modalOpen ahead of the parent's re-render, so
        // OnAfterRenderAsync does not call close a second time.
        await CloseDialogAsync();
        await OnClosed.InvokeAsync();
    }

    private async Task CloseDialogAsync()
    {
        // Skips interop when the modal never opened, for example after a failed show.
        if (!_modalOpen)
            return;

        try
        {
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
        }
        catch (JSException)
        {
        }

        _modalOpen = false;
    }

    private async Task ConfirmAsync()
    {
        await CloseDialogAsync();
        // OnClosed is not raised on this path, so the parent must set IsVisible to false itself.
        await OnConfirmed.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Only a modal still believed open is closed; unlike the other close paths, every
        // exception type is swallowed here.
        if (!_modalOpen)
            return;

        try
        {
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
        }
        catch
        {
            // Cleanup during teardown is best-effort (circuit/surface may already be gone).
        }
    }
}
