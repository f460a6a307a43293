/*
 * Shows three revenue work-queue counts as a card that fetches its own data once after the first
 * render and again on each retry. LoadAsync is the only method that sets _state and _data: it
 * marks the card Loading, asks the API for the queue counts, and settles on Loaded, Empty for a
 * null reply, or Failed for an exception. BuildRenderTree hands _state to DashboardCard and
 * supplies body content only once data exists, choosing between a single all-clear line and three
 * linked tiles.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// D-39: Revenue (Billing.Manage) — the revenue-ops work queues: open
/// disputes, pending fraud reviews, pending ledger adjustments. A tile links
/// through to its queue page; zero-everywhere renders the All-clear line,
/// which genuinely means "nothing to do" — the D-11 queues are ordered-list
/// caps, never Total/Skip. Read-only client-data rules as the other cards.
/// </summary>
public class RevenueQueueCard : ComponentBase
{
    [Inject] private IStringLocalizer<Resources.StaffDashboardResource> L { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts as Loading so the very first render, before any fetch, shows the loading state rather
    /// than an empty body.
    /// </summary>
    private DashboardCardState _state = DashboardCardState.Loading;
    private DashboardRevenueQueueDto? _data;
    private bool _loadStarted;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DashboardCard>(0);
        builder.AddComponentParameter(1, "Title", L["Dashboard_RevenueQueue_Title"].Value);
        builder.AddComponentParameter(2, "TestId", "dashboard-card-revenue-queue");
        builder.AddComponentParameter(3, "State", _state);
        // Retry reruns the same LoadAsync, so a retry goes through Loading again and replaces the
        // previous result.
        builder.AddComponentParameter(4, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            if (_data is null) return;

            // All-clear needs every count at zero; if any one is non-zero all three tiles render,
            // so counts 3, 0, 0 show tiles reading 3, 0 and 0.
            if (_data.OpenDisputes == 0 && _data.PendingFraudReviews == 0 && _data.PendingLedgerAdjustments == 0)
            {
                content.OpenElement(6, "p");
                content.AddAttribute(7, "class", "dashboard-card__all-clear");
                content.AddAttribute(8, "data-testid", "dashboard-revenue-all-clear");
                content.AddContent(9, L["Dashboard_AllClear"]);
                content.CloseElement();
                return;
            }

            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "dashboard-tiles");
            Tile("/management/revenue-share/disputes", "Dashboard_OpenDisputes", "dashboard-open-disputes", _data.OpenDisputes);
            Tile("/management/revenue-share/fraud-review", "Dashboard_PendingFraudReviews", "dashboard-pending-fraud", _data.PendingFraudReviews);
            Tile("/management/revenue-share/ledger-adjustments", "Dashboard_PendingLedgerAdjustments", "dashboard-pending-ledger", _data.PendingLedgerAdjustments);
            content.CloseElement();

            // Each call writes one anchor holding a label span and a value span, and the tiles
            // appear in call order.
            void Tile(string href, string labelKey, string testId, object value)
            {
                content.OpenElement(12, "a");
                content.AddAttribute(13, "class", "dashboard-tile");
                content.AddAttribute(14, "href", href);
                content.OpenElement(15, "span");
                content.AddAttribute(16, "class", "dashboard-tile__label");
                content.AddContent(17, L[labelKey]);
                content.CloseElement();
                content.OpenElement(18, "span");
                content.AddAttribute(19, "class", "dashboard-tile__value");
                content.AddAttribute(20, "data-testid", testId);
                content.AddContent(21, value);
                content.CloseElement();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading waits until after the first render so the Loading card paints first; the flag
        // stops this hook from starting a second load.
        if (!firstRender || _loadStarted) return;
        _loadStarted = true;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _state = DashboardCardState.Loading;
        await InvokeAsync(StateHasChanged);
        try
        {
            var data = await Api.GetDashboardRevenueQueueAsync();
            _data = data;
            // A null reply becomes Empty rather than Failed, and leaves _data null so the body
            // renders nothing.
            _state = data is null ? DashboardCardState.Empty : DashboardCardState.Loaded;
        }
        catch
        {
            // Clearing _data on failure keeps counts from an earlier load from showing beside the
            // Failed state.
            _data = null;
            _state = DashboardCardState.Failed;
        }
        await InvokeAsync(StateHasChanged);
    }
}
