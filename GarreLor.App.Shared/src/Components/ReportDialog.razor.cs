/*
 * Code-behind for a report form shown in a native dialog element, opened and closed through JS
 * interop. The parent owns IsVisible. OnParametersSet clears the draft when IsVisible turns from
 * false to true, and OnAfterRenderAsync then calls show or close once per change, tracked by
 * _modalOpen. HandleSubmitAsync validates the input, builds a SubmitReportDto, calls the API and
 * shows a toast; on success it raises OnSubmitted and then OnClose. Cancel, backdrop clicks and
 * native close all end in OnClose, and DisposeAsync closes a dialog that is still open.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Native &lt;dialog&gt;-based report popup for the content moderation
/// flow. Anonymous visitors must provide name AND email; logged-in users
/// send neither.
/// </summary>
public partial class ReportDialog : ComponentBase, IAsyncDisposable
{
    [Parameter, EditorRequired] public int TargetId { get; set; }

    /// <summary>One of: author, story, cover, chapter, comment.</summary>
    [Parameter, EditorRequired] public string TargetKind { get; set; } = string.Empty;

    /// <summary>
    /// Both optional ids are passed unchanged into the DTO and stay null when the parent leaves
    /// them unset.
    /// </summary>
    [Parameter] public int? TargetVersionId { get; set; }
    [Parameter] public int? RootStoryId { get; set; }

    /// <summary>
    /// The dialog never sets this itself; it only asks the parent to hide it through OnClose.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Fires after a successful submission so the parent can
    /// optionally react — e.g. disable the report button on the page until the
    /// page reloads. The dialog self-closes immediately after this fires.
    /// </summary>
    [Parameter] public EventCallback<SubmitReportResultDto> OnSubmitted { get; set; }

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IStringLocalizer<ReportResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILogger<ReportDialog> Logger { get; set; } = default!;

    private ElementReference _dialogRef;
    /// <summary>
    /// True only after a show call has returned without throwing, so it reflects the browser dialog
    /// rather than IsVisible.
    /// </summary>
    private bool _modalOpen;
    private string _firstName = string.Empty;
    private string _lastName = string.Empty;
    private string _email = string.Empty;
    private string _reason = string.Empty;
    private string _comment = string.Empty;
    private string? _validationError;
    private bool _isSubmitting;
    /// <summary>
    /// Holds the previous IsVisible value, so fields reset only on a false-to-true edge and not on
    /// every parameter update while the dialog is open.
    /// </summary>
    private bool _wasVisible;

    /// <summary>
    /// Reset fields when the dialog transitions false → true so a previously
    /// cancelled draft doesn't leak into the next report.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsVisible && !_wasVisible)
        {
            _firstName = string.Empty;
            _lastName = string.Empty;
            _email = string.Empty;
            _reason = string.Empty;
            _comment = string.Empty;
            _validationError = null;
            _isSubmitting = false;
        }
        // Recorded after the check so the next call compares against this value.
        _wasVisible = IsVisible;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Native <dialog> needs an explicit showModal() call — there's no
        // attribute we can flip declaratively. The interop only fires when
        // visibility transitions so we don't re-show an already-open dialog
        // (which throws).
        if (IsVisible && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                // Set only on success; if show throws, the flag stays false and the next render
                // retries while IsVisible is still true.
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "ReportDialog: garrelorDialog.show interop failed.");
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
                // Page unloaded — interop is gone, safe to swallow.
            }
            // Cleared even when close throws, so a later reopen calls show again.
            _modalOpen = false;
        }
    }

    /// <summary>Fires when the user hits Esc — without this, Cancel wouldn't see it.</summary>
    private async Task HandleNativeClose()
    {
        // The browser has already closed the dialog, so the flag is cleared without interop and
        // the next hide render skips close.
        _modalOpen = false;
        // Notifies only while the parent still shows the dialog, which avoids a second OnClose
        // after the parent has already hidden it.
        if (IsVisible)
        {
            await OnClose.InvokeAsync();
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch
            {
                // Swallow — interop may already be gone if the page tore down.
            }
        }
    }

    /// <summary>
    /// Unknown kinds fall back to the story wording, so "foo" reads like a story report.
    /// </summary>
    private string TargetPhrase() => TargetKind switch
    {
        "author" => L["Report_Target_Author"],
        "story" => L["Report_Target_Story"],
        "cover" => L["Report_Target_Cover"],
        "chapter" => L["Report_Target_Chapter"],
        "comment" => L["Report_Target_Comment"],
        _ => L["Report_Target_Story"],
    };

    /// <summary>
    /// Applies the same checks as HandleSubmitAsync but returns a bool instead of setting a
    /// message. For example, a logged-out user with reason "spam", both names filled and email "  "
    /// gets false.
    /// </summary>
    private bool CanSubmit()
    {
        if (string.IsNullOrEmpty(_reason)) return false;
        if (_reason == "other" && string.IsNullOrWhiteSpace(_comment)) return false;

        if (!AuthState.IsLoggedIn)
        {
            if (string.IsNullOrWhiteSpace(_firstName)) return false;
            if (string.IsNullOrWhiteSpace(_lastName)) return false;
            if (string.IsNullOrWhiteSpace(_email)) return false;
        }

        return true;
    }

    private async Task HandleBackdropClick()
    {
        // Ignored during a submit so the dialog cannot close while the API call is pending.
        if (_isSubmitting) return;
        await HandleCancel();
    }

    private async Task HandleCancel()
    {
        if (_isSubmitting) return;
        await OnClose.InvokeAsync();
    }

    private async Task HandleSubmitAsync()
    {
        // Stops a second request from repeated clicks while one is in flight.
        if (_isSubmitting) return;

        // Checks run in a fixed order and the first failure returns, so only one message is shown
        // at a time.
        if (string.IsNullOrEmpty(_reason))
        {
            _validationError = L["Report_ReasonRequired"];
            return;
        }
        if (_reason == "other" && string.IsNullOrWhiteSpace(_comment))
        {
            _validationError = L["Report_CommentRequiredForOther"];
            return;
        }
        if (!AuthState.IsLoggedIn)
        {
            if (string.IsNullOrWhiteSpace(_firstName))
            {
                _validationError = L["Report_FirstNameRequired"];
                return;
            }
            if (string.IsNullOrWhiteSpace(_lastName))
            {
                _validationError = L["Report_LastNameRequired"];
                return;
            }
            if (string.IsNullOrWhiteSpace(_email))
            {
                _validationError = L["Report_EmailRequired"];
                return;
            }
        }

        _validationError = null;
        // A blank comment becomes null and others are trimmed. For logged-in users all reporter
        // fields are null, so only anonymous reports carry name and email.
        var dto = new SubmitReportDto(
            TargetKind: TargetKind,
            TargetId: TargetId,
            TargetVersionId: TargetVersionId,
            RootStoryId: RootStoryId,
            Reason: _reason,
            Comment: string.IsNullOrWhiteSpace(_comment) ? null : _comment.Trim(),
            ReporterFirstName: AuthState.IsLoggedIn ? null : _firstName.Trim(),
            ReporterLastName: AuthState.IsLoggedIn ? null : _lastName.Trim(),
            ReporterEmail: AuthState.IsLoggedIn ? null : _email.Trim());

        _isSubmitting = true;
        // Renders the busy state before awaiting the API, so the UI shows it during the call.
        StateHasChanged();
        try
        {
            // Each toast Id below appends the current UTC tick count, so repeated toasts get
            // distinct ids.
            var result = await Api.SubmitReportAsync(dto);
            // A null result counts as failure; the dialog stays open with the draft intact for a
            // retry.
            if (result is null)
            {
                Toast.Show(new ToastNotification(
                    Id: $"report-error-{DateTime.UtcNow.Ticks}",
                    Title: L["Report_ToastError_Title"],
                    Body: L["Report_ToastError_Body"],
                    ActionUrl: null,
                    Type: "error"));
                return;
            }

            // Only the exact status "auto-disabled" picks the alternate body; any other status
            // gets the normal success text.
            var body = result.Status == "auto-disabled"
                ? L["Report_ToastAutoDisabled_Body"]
                : L["Report_ToastSuccess_Body"];
            Toast.Show(new ToastNotification(
                Id: $"report-ok-{DateTime.UtcNow.Ticks}",
                Title: L["Report_ToastSuccess_Title"],
                Body: body,
                ActionUrl: null,
                Type: "system"));

            // OnSubmitted fires before OnClose, so the parent gets the result while the dialog is
            // still visible.
            await OnSubmitted.InvokeAsync(result);
            await OnClose.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Any exception is logged and shown as the same error toast, and the dialog stays
            // open.
            Logger.LogWarning(ex, "ReportDialog: unexpected submission error.");
            Toast.Show(new ToastNotification(
                Id: $"report-error-{DateTime.UtcNow.Ticks}",
                Title: L["Report_ToastError_Title"],
                Body: L["Report_ToastError_Body"],
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            // Runs on every path, including the early return after a null result, so the form
            // never stays locked.
            _isSubmitting = false;
            StateHasChanged();
        }
    }
}
