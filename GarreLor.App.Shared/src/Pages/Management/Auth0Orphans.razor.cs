/*
 * Renders an admin page listing orphan rows in two tabs, pending and resolved, built by hand in
 * the render tree and wrapped in an AuthGate that is given the "User.Administer" policy. Data
 * flows from the API client into the private fields, and every render reads only those fields. The
 * first load waits until a render happens while the user is logged in. Auth changes only trigger a
 * re-render. The retry and mark-resolved actions each end by calling RefreshAsync, so the table
 * and both tab counts are reloaded from the server. Toasts report each outcome and clear
 * themselves after a delay.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Pages.Management.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.AccountPurge;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Admin surface for inspecting and resolving
/// <see cref="Auth0OrphanRowDto"/> entries whose Auth0 user could not be
/// removed. Lets ops:
/// (a) re-attempt the hard-delete via a single click on a pending row, or
/// (b) mark a row resolved when the underlying Auth0 user has been removed
///      via the Auth0 dashboard / Support.
/// </summary>
[Microsoft.AspNetCore.Components.Route("/management/auth0-orphans")]
public class Auth0Orphans : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute on each HTML element rendered here so that the
    /// component-scoped CSS rules match; a new element without it would not pick up those styles.
    /// </summary>
    private const string CssScope = "b-lkiqxvcs9r";

    /// <summary>
    /// Picks which list RefreshAsync fetches, and whether the actions column is rendered.
    /// </summary>
    private enum Tab
    {
        Pending,
        Resolved
    }

    [Inject]
    private IGarreLorApiClient Api{get;set;}
    
    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<Auth0OrphansResource> L{get;set;}
    
    [Inject]
    private IAuthState AuthState{get;set;}

    private Tab _tab = Tab.Pending;
    /// <summary>
    /// Holds only the selected tab's rows and is replaced wholesale on each refresh.
    /// </summary>
    private List<Auth0OrphanRowDto> _rows = new();
    /// <summary>
    /// Both counts come from whichever list was fetched last and feed the tab labels. They are left
    /// unchanged when a fetch returns null.
    /// </summary>
    private int _pendingCount;
    private int _resolvedCount;
    /// <summary>
    /// The row whose confirm dialog is open; null means no dialog is rendered.
    /// </summary>
    private Auth0OrphanRowDto? _markResolvedFor;
    private string? _toast;
    /// <summary>
    /// Disables the per-row action buttons while a retry or mark-resolved request is in flight.
    /// </summary>
    private bool _busy;
    private bool _initialLoadDone;

    /// <summary>
    /// The sequence numbers passed to the builder must stay fixed per source position for Blazor's
    /// diffing. RenderPage continues the numbering from 4, and the literals inside the row loop
    /// repeat for each row, as the diff expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AuthGate>(0);
        builder.AddComponentParameter(1, "Policy", "User.Administer");
        builder.AddComponentParameter(2, "DeniedTestId", "management-gate-denied");
        // RenderPage is handed to the gate as its child content rather than rendered directly
        // here.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder page)
    {
        page.OpenComponent<PageTitle>(4);
        page.AddAttribute(5, "ChildContent", (RenderFragment)(title => title.AddContent(6, L["PageTitle"].Value)));
        page.CloseComponent();
        page.AddMarkupContent(7, "\n\n");

        page.OpenElement(8, "div");
        page.AddAttribute(9, "class", "orphans-page");
        page.AddAttribute(10, "data-testid", "auth0-orphans-page");
        page.AddAttribute(11, CssScope);

        page.OpenElement(12, "header");
        page.AddAttribute(13, "class", "orphans-page__head");
        page.AddAttribute(14, CssScope);
        page.OpenElement(15, "h1");
        page.AddAttribute(16, CssScope);
        page.AddContent(17, L["PageTitle"].Value);
        page.CloseElement();
        page.AddMarkupContent(18, "\n");
        page.OpenElement(19, "p");
        page.AddAttribute(20, "class", "orphans-page__lede");
        page.AddAttribute(21, CssScope);
        page.AddContent(22, L["PageDescription"].Value);
        page.CloseElement();
        page.CloseElement();
        page.AddMarkupContent(23, "\n\n");

        page.OpenElement(24, "nav");
        page.AddAttribute(25, "class", "orphans-page__tabs");
        page.AddAttribute(26, "aria-label", "Tabs");
        page.AddAttribute(27, CssScope);
        page.OpenElement(28, "button");
        page.AddAttribute(29, "type", "button");
        page.AddAttribute(30, "class", "orphans-page__tab " + (_tab == Tab.Pending ? "orphans-page__tab--active" : ""));
        page.AddAttribute(31, "data-testid", "orphans-tab-pending");
        // Creating the callback with this as receiver makes Blazor re-render the page after
        // SwitchTab's task completes, so SwitchTab needs no StateHasChanged of its own.
        page.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTab(Tab.Pending)));
        page.AddAttribute(33, CssScope);
        // The localized string is used as a composite format string, with the count passed as
        // argument 0.
        page.AddContent(34, string.Format(L["Tab_Pending"].Value, _pendingCount));
        page.CloseElement();
        page.AddMarkupContent(35, "\n");
        page.OpenElement(36, "button");
        page.AddAttribute(37, "type", "button");
        page.AddAttribute(38, "class", "orphans-page__tab " + (_tab == Tab.Resolved ? "orphans-page__tab--active" : ""));
        page.AddAttribute(39, "data-testid", "orphans-tab-resolved");
        page.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTab(Tab.Resolved)));
        page.AddAttribute(41, CssScope);
        page.AddContent(42, string.Format(L["Tab_Resolved"].Value, _resolvedCount));
        page.CloseElement();
        page.CloseElement();

        // Also shown after a failed fetch, because RefreshAsync clears _rows when the API returns
        // null.
        if (_rows.Count == 0)
        {
            page.OpenElement(43, "p");
            page.AddAttribute(44, "class", "orphans-page__empty");
            page.AddAttribute(45, "data-testid", "orphans-empty");
            page.AddAttribute(46, CssScope);
            page.AddContent(47, _tab == Tab.Pending ? L["EmptyPending"].Value : L["EmptyResolved"].Value);
            page.CloseElement();
        }
        else
        {
            page.OpenElement(48, "div");
            page.AddAttribute(49, "class", "orphans-table-wrap");
            page.AddAttribute(50, CssScope);
            page.OpenElement(51, "table");
            page.AddAttribute(52, "class", "orphans-table");
            page.AddAttribute(53, CssScope);

            page.OpenElement(54, "thead");
            page.AddAttribute(55, CssScope);
            page.OpenElement(56, "tr");
            page.AddAttribute(57, CssScope);
            page.OpenElement(58, "th");
            page.AddAttribute(59, CssScope);
            page.AddContent(60, L["Column_Auth0UserId"].Value);
            page.CloseElement();
            page.AddMarkupContent(61, "\n");
            page.OpenElement(62, "th");
            page.AddAttribute(63, CssScope);
            page.AddContent(64, L["Column_Author"].Value);
            page.CloseElement();
            page.AddMarkupContent(65, "\n");
            page.OpenElement(66, "th");
            page.AddAttribute(67, CssScope);
            page.AddContent(68, L["Column_Age"].Value);
            page.CloseElement();
            page.AddMarkupContent(69, "\n");
            page.OpenElement(70, "th");
            page.AddAttribute(71, CssScope);
            page.AddContent(72, L["Column_Attempts"].Value);
            page.CloseElement();
            page.AddMarkupContent(73, "\n");
            page.OpenElement(74, "th");
            page.AddAttribute(75, CssScope);
            page.AddContent(76, L["Column_LastError"].Value);
            page.CloseElement();
            // Must match the per-row actions cell below so that header and body column counts
            // agree on each tab.
            if (_tab == Tab.Pending)
            {
                page.OpenElement(77, "th");
                page.AddAttribute(78, CssScope);
                page.AddContent(79, L["Column_Actions"].Value);
                page.CloseElement();
            }
            page.CloseElement();
            page.CloseElement();
            page.AddMarkupContent(80, "\n");

            page.OpenElement(81, "tbody");
            page.AddAttribute(82, CssScope);
            foreach (var row in _rows)
            {
                page.OpenElement(83, "tr");
                page.AddAttribute(84, "data-testid", $"orphan-row-{row.Id}");
                page.AddAttribute(85, CssScope);

                page.OpenElement(86, "td");
                page.AddAttribute(87, CssScope);
                page.OpenElement(88, "code");
                page.AddAttribute(89, CssScope);
                page.AddContent(90, row.Auth0UserId);
                page.CloseElement();
                page.CloseElement();
                page.AddMarkupContent(91, "\n");

                page.OpenElement(92, "td");
                page.AddAttribute(93, CssScope);
                page.AddContent(94, "#");
                // The author id is rendered with a "#" prefix.
                page.AddContent(95, row.OriginalAuthorId);
                page.CloseElement();
                page.AddMarkupContent(96, "\n");

                page.OpenElement(97, "td");
                page.AddAttribute(98, CssScope);
                page.AddContent(99, FormatAge(row.OriginalPurgeAtUtc));
                page.CloseElement();
                page.AddMarkupContent(100, "\n");

                page.OpenElement(101, "td");
                page.AddAttribute(102, CssScope);
                page.AddContent(103, row.AttemptCount);
                page.CloseElement();
                page.AddMarkupContent(104, "\n");

                page.OpenElement(105, "td");
                page.AddAttribute(106, "class", "orphans-table__error");
                page.AddAttribute(107, "title", row.LastError);
                page.AddAttribute(108, CssScope);
                // An em dash stands in for a null LastError in the cell text.
                page.AddContent(109, row.LastError ?? "—");
                page.CloseElement();

                if (_tab == Tab.Pending)
                {
                    page.OpenElement(110, "td");
                    page.AddAttribute(111, "class", "orphans-table__actions");
                    page.AddAttribute(112, CssScope);

                    page.OpenElement(113, "button");
                    page.AddAttribute(114, "type", "button");
                    page.AddAttribute(115, "class", "os-btn os-btn--sm");
                    // A bool attribute value of false drops the attribute, so the buttons are
                    // enabled whenever _busy is false.
                    page.AddAttribute(116, "disabled", _busy);
                    // Each foreach iteration has its own row variable, so each button's lambda
                    // targets its own row.
                    page.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RetryAsync(row)));
                    page.AddAttribute(118, "data-testid", $"orphan-retry-{row.Id}");
                    page.AddAttribute(119, CssScope);
                    page.AddContent(120, L["Action_Retry"].Value);
                    page.CloseElement();
                    page.AddMarkupContent(121, "\n");

                    page.OpenElement(122, "button");
                    page.AddAttribute(123, "type", "button");
                    page.AddAttribute(124, "class", "os-btn os-btn--sm os-btn--danger");
                    page.AddAttribute(125, "disabled", _busy);
                    page.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMarkResolvedModal(row)));
                    page.AddAttribute(127, "data-testid", $"orphan-mark-resolved-{row.Id}");
                    page.AddAttribute(128, CssScope);
                    page.AddContent(129, L["Action_MarkResolved"].Value);
                    page.CloseElement();

                    page.CloseElement();
                }

                page.CloseElement();
            }
            page.CloseElement();

            page.CloseElement();
            page.CloseElement();
        }

        // The row is copied into a local because ConfirmMarkResolvedAsync clears _markResolvedFor
        // before its request. The closure therefore keeps the selected row and does not read the
        // field.
        var modalFor = _markResolvedFor;
        if (modalFor is not null)
        {
            page.OpenComponent<Auth0OrphanMarkResolvedConfirm>(130);
            page.AddComponentParameter(131, "Orphan", modalFor);
            page.AddComponentParameter(132, "OnConfirm", EventCallback.Factory.Create(this, () => ConfirmMarkResolvedAsync(modalFor)));
            // Cancel only closes the dialog; no request is made.
            page.AddComponentParameter(133, "OnCancel", EventCallback.Factory.Create(this, () =>
            {
                _markResolvedFor = null;
                StateHasChanged();
            }));
            page.CloseComponent();
        }

        if (!string.IsNullOrEmpty(_toast))
        {
            page.OpenElement(134, "div");
            page.AddAttribute(135, "class", "orphans-toast");
            page.AddAttribute(136, "data-testid", "orphans-toast");
            page.AddAttribute(137, CssScope);
            page.AddContent(138, _toast);
            page.CloseElement();
        }

        page.CloseElement();
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// The event may be raised outside the renderer's context, so InvokeAsync marshals the
    /// re-render; the returned task is discarded.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribes so that AuthState stops calling into this page after it is disposed.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loads data once, after the first render at which the user is logged in. _initialLoadDone
        // keeps a later render from issuing a duplicate fetch.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // The flag is set before the await, so a render that happens during the fetch cannot
            // start a second load.
            _initialLoadDone = true;
            _ = AuthState.IsLoggedIn;
            await RefreshAsync();
            // Renders after OnAfterRenderAsync are not automatic, and RefreshAsync skips
            // StateHasChanged on a null result, so this call makes the loaded or empty state
            // appear.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Clicking the active tab does nothing. Otherwise the old tab's rows stay visible until the
    /// new fetch returns.
    /// </summary>
    private async Task SwitchTab(Tab tab)
    {
        if (_tab == tab)
        {
            return;
        }

        _tab = tab;
        await RefreshAsync();
    }

    /// <summary>
    /// Pending rows come from ListPendingOrphansAsync; resolved rows come from
    /// ListResolvedOrphansAsync, which is passed 30. Either response carries both totals, so both
    /// tab counts update on every successful fetch.
    /// </summary>
    private async Task RefreshAsync()
    {
        _ = AuthState.IsLoggedIn;
        var result = _tab == Tab.Pending
            ? await Api.ListPendingOrphansAsync()
            : await Api.ListResolvedOrphansAsync(30);

        // A null result empties the table but keeps the previous counts and does not render here;
        // the caller's re-render shows the empty message.
        if (result is null)
        {
            _rows = new List<Auth0OrphanRowDto>();
            return;
        }

        _rows = result.Items.ToList();
        _pendingCount = result.TotalPending;
        _resolvedCount = result.ResolvedLast30d;
        StateHasChanged();
    }

    /// <summary>
    /// Sets _busy before the request so the buttons render disabled while the callback's task is
    /// pending. A null reply shows an error toast and skips the refresh. Otherwise the toast
    /// reports either a resolution or the new attempt count, and the refresh moves a resolved row
    /// out of the pending list.
    /// </summary>
    private async Task RetryAsync(Auth0OrphanRowDto row)
    {
        _busy = true;
        _ = AuthState.IsLoggedIn;
        try
        {
            var updated = await Api.RetryOrphanAsync(row.Id);
            if (updated is null)
            {
                ShowToast(L["Toast_RetryError"]);
                return;
            }

            if (updated.ResolvedAtUtc is not null)
            {
                ShowToast(L["Toast_RetrySucceeded"]);
            }
            else
            {
                // The updated attempt count fills argument 0 of the localized format string.
                ShowToast(string.Format(L["Toast_RetryFailedButRecorded"].Value, updated.AttemptCount));
            }

            await RefreshAsync();
        }
        finally
        {
            // Runs even if the API call throws, so the buttons are re-enabled on every path.
            _busy = false;
        }
    }

    private void OpenMarkResolvedModal(Auth0OrphanRowDto row)
    {
        _markResolvedFor = row;
        StateHasChanged();
    }

    /// <summary>
    /// Closes the dialog before sending the request. On success it shows a toast and reloads. On
    /// failure it shows the same error text used for a failed retry, and the row stays in place.
    /// </summary>
    private async Task ConfirmMarkResolvedAsync(Auth0OrphanRowDto row)
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        _markResolvedFor = null;
        try
        {
            var ok = await Api.MarkOrphanResolvedAsync(row.Id);
            if (ok)
            {
                ShowToast(L["Toast_MarkResolved"]);
                await RefreshAsync();
            }
            else
            {
                ShowToast(L["Toast_RetryError"]);
            }
        }
        finally
        {
            _busy = false;
            // Renders after _busy is cleared so that the buttons become enabled again.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Shows the text for 3000 ms. The continuation runs off the renderer's context, so the
    /// re-render goes through InvokeAsync. Timers are not cancelled: if toast A appears at 0 s and
    /// toast B at 2 s, A's timer clears B at 3 s, after only one second.
    /// </summary>
    private void ShowToast(string text)
    {
        _toast = text;
        StateHasChanged();
        _ = Task.Delay(3000).ContinueWith(_ =>
        {
            _toast = null;
            InvokeAsync(StateHasChanged);
        });
    }

    /// <summary>
    /// Uses the largest unit that reaches at least 1 and truncates to a whole number. For example,
    /// 26.5 hours gives TotalDays 1.1 and returns "1d", 90 minutes returns "1h", and 45 seconds
    /// returns "0m". A time in the future yields a negative minute count such as "-5m". The
    /// subtraction ignores DateTime.Kind, so the input is expected to be UTC.
    /// </summary>
    private static string FormatAge(DateTime sinceUtc)
    {
        var age = DateTime.UtcNow - sinceUtc;
        if (age.TotalDays >= 1)
        {
            return $"{(int)age.TotalDays}d";
        }

        if (age.TotalHours >= 1)
        {
            return $"{(int)age.TotalHours}h";
        }

        return $"{(int)age.TotalMinutes}m";
    }
}
