/*
 * Renders an admin review page, built by hand with RenderTreeBuilder, that lists pending shared
 * voices from the API and lets the user approve, reject or suspend each one. The whole page is
 * handed to AuthGate as child content along with a policy name. After the first render, LoadAsync
 * fills _items, and the builders show a loading line, an empty line or a table depending on
 * _loading and _items. Approve calls the API at once, while reject and suspend first open one
 * shared HTML dialog through JS interop, which remembers the target id and kind and sends the
 * trimmed reason on confirm. After each successful action RefreshAsync reloads the whole list, and
 * _busy disables the action buttons while a request is pending.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.ManagementPages;

/// <summary>
/// Admin queue of community-contributed voices waiting for the admin's
/// decision: approve, reject or suspend.
/// Reached from the Moderation overview.
/// </summary>
[Route("/management/shared-voices")]
public class SharedVoiceReview : ComponentBase
{
    /// <summary>
    /// Attribute name with no value, added to every element and embedded in BackIconSvg, so style
    /// rules written against that attribute apply to this markup; any new element needs it too to
    /// be styled the same way.
    /// </summary>
    private const string Scope = "b-y3kzyakfyk";

    /// <summary>
    /// Inserted as raw markup, so it is not escaped and carries its own copy of the scope
    /// attribute.
    /// </summary>
    private const string BackIconSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-y3kzyakfyk><path d=\"M19 12H5M12 5l-7 7 7 7\" b-y3kzyakfyk></path></svg>";

    /// <summary>
    /// Current pending queue; LoadAsync and RefreshAsync replace it wholesale, and it is never
    /// edited in place.
    /// </summary>
    private List<PendingSharedVoiceDto> _items = new();
    /// <summary>
    /// Starts true because the very first render happens before LoadAsync runs; without it that
    /// render would show the empty-queue text.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True while an approve, reject or suspend call is awaiting the API; rendered as the disabled
    /// attribute on every row action button and on the dialog's confirm button until the call
    /// returns.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Shown as an alert above the list when non-null; cleared at the start of each load, action,
    /// confirm and dialog opening.
    /// </summary>
    private string? _errorMessage;

    private enum DialogKind { None, Reject, Suspend }
    /// <summary>
    /// Which action the single shared dialog serves; None when closed, in which case
    /// BuildReasonDialog still renders suspend wording into the hidden dialog.
    /// </summary>
    private DialogKind _activeDialog = DialogKind.None;
    /// <summary>
    /// Captured from the dialog element on render and passed to the JS show and close functions.
    /// </summary>
    private ElementReference _reasonDialog;
    /// <summary>
    /// Id of the voice the open dialog acts on; reset to 0 when the dialog is cancelled or its
    /// action succeeds.
    /// </summary>
    private int _dialogTargetId;
    private string _reasonText = string.Empty;

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedVoiceReviewResource> L { get; set; } = default!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L["PageTitle"].Value)));
        builder.CloseComponent();

        // The rest of the page is supplied to AuthGate as ChildContent together with the policy
        // name, so BuildGatedContent runs only when AuthGate renders that fragment.
        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Community.Manage");
        builder.AddComponentParameter(4, "DeniedTestId", "moderation-gate-denied");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildGatedContent);
        builder.CloseComponent();
    }

    private void BuildGatedContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "svr-page os-page");
        builder.AddAttribute(2, "data-testid", "shared-voice-review-page");
        builder.AddAttribute(3, Scope);

        // Each helper gets its own region, which gives it a fresh sequence-number space; that is
        // why every Build method can number from 0 without clashing with its caller.
        builder.OpenRegion(4);
        BuildHeader(builder);
        builder.CloseRegion();

        builder.OpenRegion(5);
        BuildContent(builder);
        builder.CloseRegion();

        builder.CloseElement();

        // The dialog sits outside the page div but is always rendered, so its element reference
        // exists before any button can open it; a dialog element without the open attribute stays
        // hidden until the JS show call.
        builder.OpenRegion(6);
        BuildReasonDialog(builder);
        builder.CloseRegion();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "os-page__header");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "os-page__back-btn");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/moderation")));
        builder.AddAttribute(7, "aria-label", L["BackAriaLabel"].Value);
        builder.AddAttribute(8, Scope);
        builder.AddMarkupContent(9, BackIconSvg);
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "os-page__header-text");
        builder.AddAttribute(12, Scope);

        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "os-page__title");
        builder.AddAttribute(15, Scope);
        builder.AddContent(16, L["Heading"].Value);
        builder.CloseElement();

        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "os-page__subtitle");
        builder.AddAttribute(19, Scope);
        builder.AddContent(20, L["Subtitle"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page__content");
        builder.AddAttribute(2, Scope);

        // The error is rendered apart from the loading, empty or table choice below, so a failed
        // action leaves the current table visible under the message.
        if (_errorMessage != null)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "svr-page__error");
            builder.AddAttribute(5, "role", "alert");
            builder.AddAttribute(6, "aria-live", "polite");
            builder.AddAttribute(7, Scope);
            builder.AddContent(8, _errorMessage);
            builder.CloseElement();
        }

        // Exactly one of three states renders: loading text while _loading, empty text when the
        // list has no entries, otherwise the table.
        if (_loading)
        {
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "svr-page__loading");
            builder.AddAttribute(11, Scope);
            builder.AddContent(12, L["Loading"].Value);
            builder.CloseElement();
        }
        else if (_items.Count == 0)
        {
            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "svr-page__empty");
            builder.AddAttribute(15, Scope);
            builder.AddContent(16, L["Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenRegion(17);
            BuildTable(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
    }

    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "svr-page__table-wrap");
        builder.AddAttribute(2, "data-testid", "shared-voice-review-list");
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "table");
        builder.AddAttribute(5, "class", "svr-page__table");
        builder.AddAttribute(6, Scope);

        builder.OpenElement(7, "thead");
        builder.AddAttribute(8, Scope);
        builder.OpenElement(9, "tr");
        builder.AddAttribute(10, Scope);
        // Header keys render in this order and must match the cell order in BuildRow: owner,
        // language, voice name, demo, actions. Repeating sequence numbers 11 to 13 inside the loop
        // works because every iteration emits the same element shape.
        foreach (var key in new[] { "Col_Owner", "Col_Language", "Col_VoiceName", "Col_Demo", "Col_Actions" })
        {
            builder.OpenElement(11, "th");
            builder.AddAttribute(12, Scope);
            builder.AddContent(13, L[key].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "tbody");
        builder.AddAttribute(15, Scope);
        foreach (var item in _items)
        {
            // A region per row lets BuildRow's sequence numbers restart at 0 for every item.
            builder.OpenRegion(16);
            BuildRow(builder, item);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildRow(RenderTreeBuilder builder, PendingSharedVoiceDto item)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", "svr-page__row");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "td");
        builder.AddAttribute(4, Scope);
        builder.AddContent(5, item.OwnerDisplayName);
        builder.CloseElement();

        builder.OpenElement(6, "td");
        builder.AddAttribute(7, Scope);
        builder.AddContent(8, item.Language);
        builder.CloseElement();

        builder.OpenElement(9, "td");
        builder.AddAttribute(10, Scope);
        builder.AddContent(11, item.DisplayName);
        builder.CloseElement();

        builder.OpenElement(12, "td");
        builder.AddAttribute(13, Scope);
        // With a demo, an audio player loads from a path built from the id, for example id 42
        // gives /admin/shared-voice-demo/42.mp3, and preload none means nothing is fetched until
        // play is pressed. Without a demo, a badge with the same test id is shown instead.
        if (item.HasDemo)
        {
            builder.OpenElement(14, "audio");
            builder.AddAttribute(15, "controls");
            builder.AddAttribute(16, "preload", "none");
            builder.AddAttribute(17, "src", $"/admin/shared-voice-demo/{item.Id}.mp3");
            builder.AddAttribute(18, "class", "svr-page__demo-audio");
            builder.AddAttribute(19, "data-testid", "shared-voice-demo-" + item.Id);
            // string.Format fills the localized pattern with the voice's display name, so the
            // translation needs a {0} placeholder for the name to appear.
            builder.AddAttribute(20, "aria-label", string.Format(L["Demo_PlayAria"].Value, item.DisplayName));
            builder.AddAttribute(21, Scope);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "svr-page__demo-badge svr-page__demo-badge--none");
            builder.AddAttribute(24, "data-testid", "shared-voice-demo-" + item.Id);
            builder.AddAttribute(25, Scope);
            builder.AddContent(26, L["Demo_None"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(27, "td");
        builder.AddAttribute(28, "class", "svr-page__actions");
        builder.AddAttribute(29, Scope);

        builder.OpenRegion(30);
        // Approve runs on click with no dialog, while reject and suspend only open the reason
        // dialog; each lambda captures this row's item.Id.
        BuildActionButton(builder, "os-btn os-btn-primary svr-page__action-btn",
            "shared-voice-approve-" + item.Id, () => ApproveAsync(item.Id), L["Action_Approve"].Value);
        builder.CloseRegion();

        builder.OpenRegion(31);
        BuildActionButton(builder, "os-btn os-btn-outline svr-page__action-btn",
            "shared-voice-reject-" + item.Id, () => OpenDialog(DialogKind.Reject, item.Id), L["Action_Reject"].Value);
        builder.CloseRegion();

        builder.OpenRegion(32);
        BuildActionButton(builder, "os-btn os-btn-outline svr-page__action-btn svr-page__action-btn--danger",
            "shared-voice-suspend-" + item.Id, () => OpenDialog(DialogKind.Suspend, item.Id), L["Action_Suspend"].Value);
        builder.CloseRegion();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildActionButton(RenderTreeBuilder builder, string cssClass, string testId, Func<Task> onClick, string text)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "data-testid", testId);
        // Created with this component as receiver, so the component re-renders after the handler's
        // task completes.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // A false bool makes Blazor leave the disabled attribute out entirely; true renders it.
        builder.AddAttribute(5, "disabled", _busy);
        builder.AddAttribute(6, Scope);
        builder.AddContent(7, text);
        builder.CloseElement();
    }

    private void BuildReasonDialog(RenderTreeBuilder builder)
    {
        // Every text in the dialog is chosen by this flag, so both None and Suspend show suspend
        // wording.
        var isReject = _activeDialog == DialogKind.Reject;

        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "svr-page__dialog");
        builder.AddAttribute(2, "data-testid", "shared-voice-reason-dialog");
        builder.AddAttribute(3, Scope);
        builder.AddElementReferenceCapture(4, reference => _reasonDialog = reference);

        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "class", "svr-page__dialog-title");
        builder.AddAttribute(7, Scope);
        builder.AddContent(8, L[isReject ? "RejectDialog_Title" : "SuspendDialog_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "svr-page__dialog-body");
        builder.AddAttribute(11, Scope);
        builder.AddContent(12, L[isReject ? "RejectDialog_Body" : "SuspendDialog_Body"].Value);
        builder.CloseElement();

        builder.OpenElement(13, "textarea");
        builder.AddAttribute(14, "class", "os-input svr-page__dialog-reason");
        builder.AddAttribute(15, "rows", "4");
        builder.AddAttribute(16, "placeholder", L[isReject ? "RejectDialog_Placeholder" : "SuspendDialog_Placeholder"].Value);
        builder.AddAttribute(17, "data-testid", "shared-voice-reason-input");
        // The binder writes the textarea's value into _reasonText on the change event, mapping
        // null to empty, and SetUpdatesAttributeName tells the renderer that the browser updates
        // value itself.
        builder.AddAttribute(18, "value", BindConverter.FormatValue(_reasonText));
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value => _reasonText = value ?? string.Empty, _reasonText));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(20, Scope);
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "svr-page__dialog-actions");
        builder.AddAttribute(23, Scope);

        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "class", "os-btn");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "data-testid", "shared-voice-reason-cancel");
        // Cancel is not disabled by _busy, so the dialog can be closed while a request is still
        // pending.
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogAsync));
        builder.AddAttribute(29, Scope);
        builder.AddContent(30, L[isReject ? "RejectDialog_Cancel" : "SuspendDialog_Cancel"].Value);
        builder.CloseElement();

        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "class", "os-btn os-btn--danger");
        builder.AddAttribute(33, "type", "button");
        builder.AddAttribute(34, "data-testid", "shared-voice-reason-confirm");
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDialogAsync));
        builder.AddAttribute(36, "disabled", _busy);
        builder.AddAttribute(37, Scope);
        builder.AddContent(38, L[isReject ? "RejectDialog_Confirm" : "SuspendDialog_Confirm"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading starts only after the first render, so the user first sees the loading text;
        // later renders never reload.
        if (firstRender) await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        _errorMessage = null;
        // Re-render before the await so the loading text shows while the request runs.
        StateHasChanged();

        var items = await Api.GetPendingSharedVoicesAsync();
        // ToList materializes the returned sequence so every render iterates the same stored list.
        _items = items.ToList();

        _loading = false;
        StateHasChanged();
    }

    private async Task ApproveAsync(int id)
    {
        _busy = true;
        _errorMessage = null;
        // Render now so the buttons appear disabled during the call.
        StateHasChanged();
        _ = AuthState.IsLoggedIn;
        var ok = await Api.ApproveSharedVoiceAsync(id);
        _busy = false;

        // On failure the list is left as it was and the localized error shows; on success the
        // whole queue is fetched again, so the voice disappears only if the server no longer lists
        // it.
        if (!ok)
        {
            _errorMessage = L["Error_ApproveFailed"];
            StateHasChanged();
            return;
        }

        await RefreshAsync();
    }

    private async Task OpenDialog(DialogKind kind, int id)
    {
        // Clearing the reason and any error means each opening starts with an empty textarea, and
        // the render requested here switches the dialog's texts to the chosen kind.
        _activeDialog = kind;
        _dialogTargetId = id;
        _reasonText = string.Empty;
        _errorMessage = null;
        StateHasChanged();
        // Shows the already-rendered dialog through the JS helper using the captured element
        // reference.
        await Js.InvokeVoidAsync("garrelorDialog.show", _reasonDialog);
    }

    private async Task CloseDialogAsync()
    {
        // Closes the dialog through JS first, then clears kind, target id and reason so the next
        // opening starts fresh.
        await Js.InvokeVoidAsync("garrelorDialog.close", _reasonDialog);
        _activeDialog = DialogKind.None;
        _dialogTargetId = 0;
        _reasonText = string.Empty;
        StateHasChanged();
    }

    private async Task ConfirmDialogAsync()
    {
        // A reason is required: empty or whitespace-only text, such as three spaces, sets the
        // error and leaves the dialog open without sending anything.
        if (string.IsNullOrWhiteSpace(_reasonText))
        {
            _errorMessage = L["Error_ReasonRequired"];
            StateHasChanged();
            return;
        }

        // Id, kind and trimmed reason are read before the await so the request uses the values
        // seen at confirm time; for example a reason of "  spam  " is sent as "spam".
        var id = _dialogTargetId;
        var kind = _activeDialog;
        var reason = _reasonText.Trim();

        _busy = true;
        _errorMessage = null;
        StateHasChanged();
        _ = AuthState.IsLoggedIn;
        // Any kind other than Reject goes to the suspend call.
        bool ok = kind == DialogKind.Reject
            ? await Api.RejectSharedVoiceAsync(id, reason)
            : await Api.SuspendSharedVoiceAsync(id, reason);
        _busy = false;

        // On failure the dialog stays open with the reason kept for a retry, and the message is
        // chosen by kind.
        if (!ok)
        {
            _errorMessage = kind == DialogKind.Reject ? L["Error_RejectFailed"] : L["Error_SuspendFailed"];
            StateHasChanged();
            return;
        }

        // Only after a successful call is the dialog closed and its state reset; RefreshAsync then
        // renders the reloaded list.
        await Js.InvokeVoidAsync("garrelorDialog.close", _reasonDialog);
        _activeDialog = DialogKind.None;
        _dialogTargetId = 0;
        _reasonText = string.Empty;
        await RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        // Reloads the queue without touching _loading or _errorMessage, so the old table stays on
        // screen until the new list replaces it in one render.
        _ = AuthState.IsLoggedIn;
        var items = await Api.GetPendingSharedVoicesAsync();
        _items = items.ToList();
        StateHasChanged();
    }
}
