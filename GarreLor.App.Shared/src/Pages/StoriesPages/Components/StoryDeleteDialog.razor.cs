using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Pages.StoriesPages.Components;

/// <summary>
/// Author confirmation modal for story deletion.
/// Shows story title + deletion notice + Confirm/Cancel.
/// On success: closes, emits OnDeleted(graceEndsUtc) so the parent can redirect.
/// On blocked or failed deletes: shows an inline error without closing.
/// </summary>
public class StoryDeleteDialog : ComponentBase, IAsyncDisposable
{
    /// <summary>Scoped-CSS attribute shared by every element of this component.</summary>
    private const string ScopeAttribute = "b-7fkkx0yahl";

    [Parameter] public int StoryId { get; set; }
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public string StoryTitle { get; set; } = string.Empty;

    /// <summary>
    /// When <c>true</c>, renders the Admin-Mode variant: "Admin mode" label and an
    /// immediate-delete CTA, bypassing the grace window.
    /// </summary>
    [Parameter] public bool IsAdminMode { get; set; }

    /// <summary>
    /// Fired after a successful author-flow delete with the grace-window expiry
    /// (UTC), or null when no grace window applies.
    /// </summary>
    [Parameter]
    public EventCallback<DateTime?> OnDeleted { get; set; }

    /// <summary>
    /// Fired after a successful admin-mode immediate delete.
    /// </summary>
    [Parameter]
    public EventCallback OnDeletedImmediate { get; set; }

    /// <summary>Fired when the dialog requests close (Cancel or X). Parent must set IsVisible = false.</summary>
    [Parameter]
    public EventCallback OnClosed { get; set; }

    /// <summary>Underlying &lt;dialog&gt; element reference for showModal() / close().</summary>
    private ElementReference _dialogRef;

    /// <summary>Tracks whether showModal() has been called so close cleanup is symmetric.</summary>
    private bool _modalOpen;

    [Inject] private IGarreLorApiClient   ApiClient { get; set; } = null!;
    [Inject] private IToastService         Toast      { get; set; } = null!;
    [Inject] private IFeatureFlags         Flags      { get; set; } = null!;
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = null!;
    [Inject] private ILogger<StoryDeleteDialog> Logger { get; set; } = null!;
    [Inject] private IJSRuntime            JS         { get; set; } = null!;
    /// <summary>Session state.</summary>
    [Inject] private IAuthState AuthState { get; set; } = null!;

    private bool _isBusy;

    /// <summary>
    /// Separate busy-flag for Admin Mode so the spinner is shown on the admin confirm
    /// button rather than on the author confirm button.
    /// </summary>
    private bool _isAdminBusy;

    private string? _errorMessage;

    /// <summary>
    /// Guards against re-opening showModal() when IsVisible was already true through a previous
    /// instance (e.g. parent's flag persists across dialog opens).
    /// </summary>
    private bool _wasVisible;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "story-delete-dialog-native");
        builder.AddAttribute(2, "aria-labelledby", "story-delete-dialog-title");
        builder.AddAttribute(3, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        builder.AddAttribute(5, ScopeAttribute);
        builder.AddElementReferenceCapture(6, value => _dialogRef = value);

        // The outer dialog element is always emitted so _dialogRef is captured even while hidden;
        // only its content depends on visibility and the feature flag.
        if (IsVisible && Flags.AuthorStoryDeletionEnabled)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "story-delete-dialog");
            // Stops content clicks reaching the dialog's own onclick, which would otherwise treat
            // them as backdrop clicks and close the dialog.
            builder.AddEventStopPropagationAttribute(9, "onclick", true);
            builder.AddAttribute(10, ScopeAttribute);

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "story-delete-dialog__header");
            builder.AddAttribute(13, ScopeAttribute);

            builder.OpenElement(14, "h2");
            builder.AddAttribute(15, "class", "story-delete-dialog__title");
            builder.AddAttribute(16, "id", "story-delete-dialog-title");
            builder.AddAttribute(17, ScopeAttribute);
            builder.AddContent(18, L["StoryDelete_DialogTitle"].Value);
            builder.CloseElement();

            // The header close button shares the busy gate with Cancel so the dialog cannot be
            // dismissed while a delete request is in flight.
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "os-btn os-btn-ghost story-delete-dialog__close");
            builder.AddAttribute(23, "aria-label", L["StoryDelete_CancelBtn"].Value);
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogInvokeAsync));
            builder.AddAttribute(25, "disabled", _isBusy);
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddContent(27, "✕");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "story-delete-dialog__story-name");
            builder.AddAttribute(31, ScopeAttribute);
            builder.AddContent(32, StoryTitle);
            builder.CloseElement();

            builder.OpenElement(34, "p");
            builder.AddAttribute(35, "class", "story-delete-dialog__body");
            builder.AddAttribute(36, ScopeAttribute);
            builder.AddContent(37, L["StoryDelete_Body"].Value);
            builder.CloseElement();

            // Blocked and failed deletes land here; the dialog stays open so the author can read
            // the message and retry or cancel.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                builder.OpenElement(38, "p");
                builder.AddAttribute(39, "class", "story-delete-dialog__error");
                builder.AddAttribute(40, "role", "alert");
                builder.AddAttribute(41, ScopeAttribute);
                builder.AddContent(42, _errorMessage);
                builder.CloseElement();
            }

            if (!IsAdminMode)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "story-delete-dialog__actions");
                builder.AddAttribute(45, ScopeAttribute);

                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "type", "button");
                builder.AddAttribute(48, "class", "os-btn os-btn-outline");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogInvokeAsync));
                builder.AddAttribute(50, "disabled", _isBusy);
                builder.AddAttribute(51, ScopeAttribute);
                builder.AddContent(52, L["StoryDelete_CancelBtn"].Value);
                builder.CloseElement();

                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "type", "button");
                builder.AddAttribute(56, "class", "os-btn os-btn-danger");
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteAsync));
                builder.AddAttribute(58, "disabled", _isBusy);
                builder.AddAttribute(59, "data-testid", "story-delete-dialog-confirm");
                builder.AddAttribute(60, ScopeAttribute);
                // _isBusy alone is not enough: the spinner must stay off this button while an
                // admin delete is running, since both flags are set then.
                if (_isBusy && !_isAdminBusy)
                {
                    builder.AddMarkupContent(61, "<span class=\"os-spinner os-spinner-inline\" aria-hidden=\"true\" b-7fkkx0yahl></span>");
                }
                builder.AddContent(62, L["StoryDelete_ConfirmBtn"].Value);
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "story-delete-dialog__admin-section");
                builder.AddAttribute(65, ScopeAttribute);

                builder.OpenElement(66, "p");
                builder.AddAttribute(67, "class", "story-delete-dialog__admin-label");
                builder.AddAttribute(68, ScopeAttribute);
                builder.AddContent(69, L["StoryDelete_AdminSection"].Value);
                builder.CloseElement();

                builder.OpenElement(71, "p");
                builder.AddAttribute(72, "class", "story-delete-dialog__admin-body");
                builder.AddAttribute(73, ScopeAttribute);
                builder.AddContent(74, L["StoryDelete_AdminBody"].Value);
                builder.CloseElement();

                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "story-delete-dialog__actions");
                builder.AddAttribute(78, ScopeAttribute);

                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "type", "button");
                builder.AddAttribute(81, "class", "os-btn os-btn-outline");
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogInvokeAsync));
                builder.AddAttribute(83, "disabled", _isBusy);
                builder.AddAttribute(84, ScopeAttribute);
                builder.AddContent(85, L["StoryDelete_CancelBtn"].Value);
                builder.CloseElement();

                builder.OpenElement(87, "button");
                builder.AddAttribute(88, "type", "button");
                builder.AddAttribute(89, "class", "os-btn os-btn-danger story-delete-dialog__admin-btn");
                builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAdminDeleteAsync));
                // Disabled on _isBusy rather than _isAdminBusy, so either delete flow locks every
                // button in the dialog.
                builder.AddAttribute(91, "disabled", _isBusy);
                builder.AddAttribute(92, "data-testid", "story-delete-dialog-admin-confirm");
                builder.AddAttribute(93, ScopeAttribute);
                if (_isAdminBusy)
                {
                    builder.AddMarkupContent(94, "<span class=\"os-spinner os-spinner-inline\" aria-hidden=\"true\" b-7fkkx0yahl></span>");
                }
                builder.AddContent(95, L["StoryDelete_AdminConfirmBtn"].Value);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Reset happens only on the false-to-true edge; other parameter updates while open keep an
        // existing error message or busy state.
        if (IsVisible && !_wasVisible)
        {
            // Reset transient state each time the dialog is opened.
            _errorMessage = null;
            _isBusy       = false;
            _isAdminBusy  = false;
        }

        _wasVisible = IsVisible;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render, not just the first, because IsVisible can change on any
        // parameter update; _modalOpen keeps show and close from being sent twice.
        if (IsVisible && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                // Set only after the interop call returns, so a failed show leaves the flag false
                // and the next render tries again.
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "StoryDeleteDialog: garrelorDialog.show interop failed.");
            }
        }
        else if (!IsVisible && _modalOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef); }
            catch (JSException) { /* hot-reload / dispose races */ }

            // Cleared even if close failed, so a later open is not skipped because of a stale
            // flag.
            _modalOpen = false;
        }
    }

    /// <summary>
    /// Fired by the native &lt;dialog&gt;'s onclose event (ESC key or JS close()).
    /// Notifies the parent component so it can clear its IsVisible gate.
    /// </summary>
    private async Task HandleNativeClose()
    {
        // The browser has already closed the dialog here, so no close interop is sent; only the
        // flag is synced.
        _modalOpen = false;
        // Only notifies while the parent still has IsVisible true; a close driven by the parent
        // setting IsVisible false does not echo back as a second OnClosed.
        if (IsVisible)
            await OnClosed.InvokeAsync();
    }

    /// <summary>
    /// Handles clicks on the dialog itself (the transparent backdrop surface).
    /// ::backdrop pseudo-element captures clicks outside the dialog content.
    /// Clicks inside the content stop propagation, so only outside clicks close.
    /// </summary>
    private async Task HandleBackdropClick()
    {
        if (_isBusy)
            return;
        // Native dialog: clicking ::backdrop fires on the dialog itself with no ancestor wrapper.
        await CloseDialogInvokeAsync();
    }

    private async Task CloseDialogInvokeAsync()
    {
        if (_isBusy)
            return;
        // The native close comes first, then the parent is told; the parent is expected to set
        // IsVisible to false in response.
        await CloseDialogAsync();
        await OnClosed.InvokeAsync();
    }

    private async Task CloseDialogAsync()
    {
        if (_modalOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef); }
            catch (JSException) { /* dispose races */ }
            _modalOpen = false;
        }
    }

    private async Task ConfirmDeleteAsync()
    {
        // Re-entry guard: a second click before the first request finishes is ignored.
        if (_isBusy) return;
        _ = AuthState.IsLoggedIn; // silence unused; StateHasChanged triggers Razor re-render
        _isBusy       = true;
        _errorMessage = null;
        // Renders the disabled buttons and spinner before the await so they show while the request
        // is pending.
        StateHasChanged();

        try
        {
            var result = await ApiClient.DeleteStoryAsync(StoryId);

            if (result.Succeeded)
            {
                // With a grace end, the toast shows it in local time using the short "g" date/time
                // pattern; without one, it uses the no-grace text.
                var body = result.GraceEndsUtc is null
                    ? L["StoryDelete_ToastBodyNoGrace"].Value
                    : string.Format(L["StoryDelete_ToastBody"].Value, result.GraceEndsUtc.Value.ToLocalTime().ToString("g"));

                // Ticks in the Id keep toasts for repeated deletes of the same story distinct.
                Toast.Show(new ToastNotification(
                    Id:       $"story-deleted-{StoryId}-{DateTime.UtcNow.Ticks}",
                    Title:    L["StoryDelete_ToastTitle"],
                    Body:     body,
                    ActionUrl: null,
                    Type: "system"));

                // The dialog is closed before OnDeleted fires so the parent can navigate away
                // without leaving the modal open.
                await CloseDialogAsync();
                await OnDeleted.InvokeAsync(result.GraceEndsUtc);
                return;
            }

            // Handle blocked reasons reported by the API
            if (result.BlockedReason is not null)
            {
                // Only "generating" and "contest_active" get specific messages; any other reason
                // string falls back to the generic blocked text.
                _errorMessage = result.BlockedReason switch
                {
                    "generating" => L["StoryDelete_BlockedGenerating"],
                    "contest_active" => L["StoryDelete_BlockedContest"],
                    _ => L["StoryDelete_BlockedGeneric"],
                };

                Logger.LogInformation(
                    "StoryDeleteDialog: delete blocked storyId={StoryId} reason={Reason}",
                    StoryId, result.BlockedReason);
                return;
            }

            // Network/5xx — Result.Failure from API client
            Logger.LogError(
                "StoryDeleteDialog: DeleteStoryAsync failed for storyId={StoryId} (network/5xx)",
                StoryId);
            // Reached when the result is neither succeeded nor blocked.
            _errorMessage = L["StoryDelete_Error"];
        }
        catch (Exception ex)
        {
            Logger.LogError(ex,
                "StoryDeleteDialog: DeleteStoryAsync threw storyId={StoryId}",
                StoryId);
            _errorMessage = L["StoryDelete_Error"];
        }
        finally
        {
            // Runs on every path, including success after the dialog closed, so busy state never
            // sticks and the buttons come back.
            _isBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Admin Mode immediate-delete confirm. Differs from the author path in that
    /// there is no grace window: the story is removed the moment the admin clicks confirm.
    /// On success the parent's <see cref="OnDeletedImmediate"/> is invoked.
    /// </summary>
    private async Task ConfirmAdminDeleteAsync()
    {
        if (_isBusy) return;
        _ = AuthState.IsLoggedIn; // silence unused; StateHasChanged triggers Razor re-render
        _isBusy       = true;
        // Both flags are set: _isBusy locks all controls and stops the author path from running,
        // while _isAdminBusy puts the spinner on the admin button.
        _isAdminBusy  = true;
        _errorMessage = null;
        StateHasChanged();

        try
        {
            // This call returns only a boolean, so there is no grace time or blocked reason to
            // show; every false result gets the same generic error.
            var isSuccess = await ApiClient.AdminDeleteStoryImmediateAsync(StoryId);

            if (isSuccess)
            {
                Toast.Show(new ToastNotification(
                    Id:       $"story-admin-deleted-{StoryId}-{DateTime.UtcNow.Ticks}",
                    Title:    L["StoryDelete_AdminToastTitle"],
                    Body:     L["StoryDelete_AdminToastBody"],
                    ActionUrl: null,
                    Type: "system"));

                // Closed before OnDeletedImmediate fires, matching the author flow order.
                await CloseDialogAsync();
                await OnDeletedImmediate.InvokeAsync();
                return;
            }

            // Any non-2xx / exception — inline error, stays open
            Logger.LogError(
                "StoryDeleteDialog: AdminDeleteStoryImmediateAsync returned false for storyId={StoryId}",
                StoryId);
            _errorMessage = L["StoryDelete_Error"];
        }
        catch (Exception ex)
        {
            Logger.LogError(ex,
                "StoryDeleteDialog: AdminDeleteStoryImmediateAsync threw storyId={StoryId}",
                StoryId);
            _errorMessage = L["StoryDelete_Error"];
        }
        finally
        {
            _isBusy      = false;
            _isAdminBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Closes the native dialog if the component is disposed while it is open
    /// (e.g. navigating away without explicitly closing it).
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Only closes the dialog if it is still open; any exception is swallowed so disposal never
        // throws.
        if (_modalOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef); }
            catch { /* hot-reload / circuit-disconnect race */ }
        }
    }
}
