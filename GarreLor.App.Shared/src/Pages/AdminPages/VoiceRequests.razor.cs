/*
 * Renders an admin table of voice requests inside an AuthGate for the "Voice.Manage" policy, with
 * approve and deny buttons for each author, a relative request age and a short-lived toast. The
 * first load starts from OnAfterRenderAsync once AuthState reports a signed-in user; auth changes
 * only force a re-render, which lets that check run again. Approve and deny follow one flow: set
 * _busy, call the API, toast the outcome, reload through RefreshAsync on success, then clear
 * _busy. _rows, _busy and _toast hold all of the state the render reads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Admin;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// Admin queue of authors who have asked the operator to
/// enable outbound-podcast text-to-speech.
///
/// <para>Each row exposes two buttons:</para>
/// <list type="bullet">
///   <item><description><b>Approve</b> approves the author's request
///   (the row drops off the queue on the next refresh).</description></item>
///   <item><description><b>Deny</b> denies the author's request and drops
///   the row from the queue.</description></item>
/// </list>
///
/// <para>The page reloads the queue after every successful action — there's no
/// optimistic mutation, so the table is never out of sync with the server.</para>
/// </summary>
[Route("/admin/voice-requests")]
public class VoiceRequests : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to each HTML element BuildPage emits, header cells included,
    /// so every element the page draws carries the same marker.
    /// </summary>
    private const string ScopeId = "b-c6urbydl6y";

    /// <summary>
    /// RefreshAsync replaces this list as a whole and never edits it in place; an empty list
    /// renders the empty-state paragraph instead of the table.
    /// </summary>
    private List<AdminVoiceRequestRowDto> _rows = [];
    /// <summary>
    /// True while an approve or deny call is in flight; it disables the buttons in every row, not
    /// only the clicked one, so a second action can't start until the first finishes.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Null or empty hides the toast; ShowToast sets it and clears it again after three seconds.
    /// </summary>
    private string? _toast;

    [Inject] private IGarreLorApiClient Api { get; set; } = null!;
    [Inject] private IStringLocalizer<VoiceRequestsResource> L { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;

    /// <summary>
    /// Set once the initial <see cref="RefreshAsync"/> has been started, so
    /// later renders (every state change inside <see cref="RefreshAsync"/>
    /// triggers OnAfterRender) never fire it again.
    /// </summary>
    private bool _initialLoadDone;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AuthGate>(0);
        builder.AddComponentParameter(1, "Policy", "Voice.Manage");
        builder.AddComponentParameter(2, "DeniedTestId", "management-gate-denied");
        // BuildPage is passed as a method-group RenderFragment, so the page body reaches the
        // output through AuthGate's ChildContent rather than being built directly by this
        // component.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    private void BuildPage(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(0, L["PageTitle"].Value)));
        b.CloseComponent();

        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "voice-requests-page");
        b.AddAttribute(4, "data-testid", "admin-voice-requests-page");
        b.AddAttribute(5, ScopeId);

        b.OpenElement(6, "header");
        b.AddAttribute(7, "class", "voice-requests-page__head");
        b.AddAttribute(8, ScopeId);
        b.OpenElement(9, "h1");
        b.AddAttribute(10, ScopeId);
        b.AddContent(11, L["PageTitle"].Value);
        b.CloseElement();
        b.OpenElement(12, "p");
        b.AddAttribute(13, "class", "voice-requests-page__lede");
        b.AddAttribute(14, ScopeId);
        b.AddContent(15, L["PageDescription"].Value);
        b.CloseElement();
        b.CloseElement();

        if (_rows.Count == 0)
        {
            b.OpenElement(16, "p");
            b.AddAttribute(17, "class", "voice-requests-page__empty");
            b.AddAttribute(18, "data-testid", "voice-requests-empty");
            b.AddAttribute(19, ScopeId);
            b.AddContent(20, L["Empty"].Value);
            b.CloseElement();
        }
        else
        {
            b.OpenElement(21, "div");
            b.AddAttribute(22, "class", "voice-requests-table-wrap");
            b.AddAttribute(23, ScopeId);
            b.OpenElement(24, "table");
            b.AddAttribute(25, "class", "voice-requests-table");
            b.AddAttribute(26, ScopeId);

            b.OpenElement(27, "thead");
            b.AddAttribute(28, ScopeId);
            b.OpenElement(29, "tr");
            b.AddAttribute(30, ScopeId);
            HeaderCell(b, 31, "Column_Author");
            HeaderCell(b, 32, "Column_Requested");
            HeaderCell(b, 33, "Column_Actions");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(34, "tbody");
            b.AddAttribute(35, ScopeId);
            // Each button lambda captures the current foreach row, so a click acts on its own
            // row's author even though all rows reuse sequence numbers 36 to 64.
            foreach (var row in _rows)
            {
                b.OpenElement(36, "tr");
                b.AddAttribute(37, "data-testid", $"voice-request-row-{row.AuthorId}");
                b.AddAttribute(38, ScopeId);

                b.OpenElement(39, "td");
                b.AddAttribute(40, ScopeId);
                b.AddContent(41, row.AuthorName);
                b.CloseElement();

                b.OpenElement(42, "td");
                b.AddAttribute(43, ScopeId);
                b.AddContent(44, FormatAge(row.RequestedAtUtc));
                b.CloseElement();

                b.OpenElement(45, "td");
                b.AddAttribute(46, "class", "voice-requests-table__actions");
                b.AddAttribute(47, ScopeId);

                b.OpenElement(48, "button");
                b.AddAttribute(49, "type", "button");
                b.AddAttribute(50, "class", "os-btn os-btn--sm os-btn--primary");
                b.AddAttribute(51, "disabled", _busy);
                b.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApproveAsync(row)));
                b.AddAttribute(53, "data-testid", $"voice-request-approve-{row.AuthorId}");
                b.AddAttribute(54, ScopeId);
                b.AddContent(55, L["Approve"].Value);
                b.CloseElement();

                b.AddMarkupContent(56, " ");

                b.OpenElement(57, "button");
                b.AddAttribute(58, "type", "button");
                b.AddAttribute(59, "class", "os-btn os-btn--sm os-btn--danger");
                b.AddAttribute(60, "disabled", _busy);
                b.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DenyAsync(row)));
                b.AddAttribute(62, "data-testid", $"voice-request-deny-{row.AuthorId}");
                b.AddAttribute(63, ScopeId);
                b.AddContent(64, L["Deny"].Value);
                b.CloseElement();

                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();

            b.CloseElement();
            b.CloseElement();
        }

        if (!string.IsNullOrEmpty(_toast))
        {
            b.OpenElement(65, "div");
            b.AddAttribute(66, "class", "voice-requests-toast");
            b.AddAttribute(67, "data-testid", "voice-requests-toast");
            b.AddAttribute(68, ScopeId);
            b.AddContent(69, _toast);
            b.CloseElement();
        }

        b.CloseElement();
    }

    private void HeaderCell(RenderTreeBuilder b, int sequence, string key)
    {
        // The region gives each cell its own sequence-number space, so every call can use 0 to 2
        // inside while the outer values 31, 32 and 33 keep the three header cells distinct for
        // diffing.
        b.OpenRegion(sequence);
        b.OpenElement(0, "th");
        b.AddAttribute(1, ScopeId);
        b.AddContent(2, L[key].Value);
        b.CloseElement();
        b.CloseRegion();
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// The event may be raised outside the renderer's synchronization context, so the re-render is
    /// marshalled through InvokeAsync and the returned task is discarded.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing stops AuthState from keeping a reference to this component and calling it
    /// after it leaves the page.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    /// <summary>
    /// Loading waits until after the first render and runs once the user is logged in.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The check ignores firstRender, because the signed-in state may only become true on a
        // later render.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            _initialLoadDone = true;
            _ = AuthState.IsLoggedIn;
            await RefreshAsync();
            await InvokeAsync(StateHasChanged);
        }
        // Intentionally NO AuthState.AuthChanged subscription. See the comment
        // on the field above for the full rationale.
    }

    private async Task RefreshAsync()
    {
        _ = AuthState.IsLoggedIn;
        var rows = await Api.GetVoiceRequestsAsync();
        // A null response is treated as an empty queue, and ToList copies the rows into a new list
        // before the re-render.
        _rows = rows is null ? [] : rows.ToList();
        StateHasChanged();
    }

    private async Task ApproveAsync(AdminVoiceRequestRowDto row)
    {
        _ = AuthState.IsLoggedIn;
        // The flag is set and rendered before the await, so the buttons are already disabled while
        // the request runs.
        _busy = true;
        StateHasChanged();
        try
        {
            bool ok = await Api.ApproveVoiceRequestAsync(row.AuthorId);
            ShowToast(ok ? L["Toast_Approved"] : L["Toast_Error"]);
            // Only a successful call reloads the queue; on failure the error toast shows and _rows
            // is left as it was.
            if (ok) await RefreshAsync();
        }
        finally
        {
            // The finally block re-enables the buttons even when the API call or the reload
            // throws.
            _busy = false;
            StateHasChanged();
        }
    }

    private async Task DenyAsync(AdminVoiceRequestRowDto row)
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        StateHasChanged();
        try
        {
            bool ok = await Api.DenyVoiceRequestAsync(row.AuthorId);
            ShowToast(ok ? L["Toast_Denied"] : L["Toast_Error"]);
            if (ok) await RefreshAsync();
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    private void ShowToast(string text)
    {
        _toast = text;
        StateHasChanged();
        // The delay continuation may run outside the renderer's context, so it clears the field
        // and then re-renders through InvokeAsync.
        _ = Task.Delay(3000).ContinueWith(_ =>
        {
            _toast = null;
            _ = InvokeAsync(StateHasChanged);
        });
    }

    private string FormatAge(DateTime sinceUtc)
    {
        var delta = DateTime.UtcNow - sinceUtc;
        // Picks the largest whole unit and truncates: 26 hours gives "1d", 90 minutes gives "1h"
        // and 45 seconds gives "0m".
        var display = delta.TotalDays >= 1 ? $"{(int)delta.TotalDays}d"
            : delta.TotalHours >= 1 ? $"{(int)delta.TotalHours}h"
            : $"{(int)delta.TotalMinutes}m";
        // The unit string is passed as the first format argument to the localized RequestedAgo
        // text.
        return string.Format(L["RequestedAgo"].Value, display);
    }
}
