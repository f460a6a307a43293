/*
 * Shows payout batches grouped by status, plus the newest batch date, as a card that loads its own
 * data once after the first render and again on retry. LoadAsync sets Loading and re-renders,
 * awaits the snapshot fetch, then settles _state on Loaded, Empty for a null reply, or Failed for
 * an exception, clearing _data on failure. BuildRenderTree passes _state and a fixed
 * reconciliation-link footer to DashboardCard and fills the body from _data: a no-batches line
 * when the status list is empty, otherwise one tile per status followed by an optional date tile.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// D-38: Revenue (Billing.Manage) — last month's close visibility: the
/// payout batch count per status and the most recent batch date,
/// plus a link to the reconciliation page. With no batches at all the card
/// says so instead of showing tiles.
/// </summary>
public class RevenueSnapshotCard : ComponentBase
{
    [Inject] private IStringLocalizer<Resources.StaffDashboardResource> L { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    private DashboardCardState _state = DashboardCardState.Loading;
    private DashboardRevenueSnapshotDto? _data;
    private bool _loadStarted;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DashboardCard>(0);
        builder.AddComponentParameter(1, "Title", L["Dashboard_RevenueSnapshot_Title"].Value);
        builder.AddComponentParameter(2, "TestId", "dashboard-card-revenue-snapshot");
        builder.AddComponentParameter(3, "State", _state);
        builder.AddComponentParameter(4, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
        // The footer fragment is handed over on every render whatever _state holds; it reads no
        // loaded data.
        builder.AddComponentParameter(5, "Footer", FooterFragment);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
        {
            if (_data is null) return;

            // An empty status list takes precedence over LatestBatchDate: the no-batches line
            // returns before any date tile is considered.
            if (_data.PayoutBatchesByStatus.Count == 0)
            {
                content.OpenElement(7, "p");
                content.AddAttribute(8, "class", "dashboard-card__all-clear");
                content.AddAttribute(9, "data-testid", "dashboard-no-batches");
                content.AddContent(10, L["Dashboard_NoBatches"]);
                content.CloseElement();
                return;
            }

            content.OpenElement(11, "div");
            content.AddAttribute(12, "class", "dashboard-tiles");
            foreach (var batch in _data.PayoutBatchesByStatus)
            {
                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "dashboard-tile");
                // Keying by status keeps each tile's identity across reloads when the list order
                // changes; status values must be unique among the tiles, since the renderer
                // rejects duplicate sibling keys.
                content.SetKey(batch.Status);
                content.OpenElement(15, "span");
                content.AddAttribute(16, "class", "dashboard-tile__label");
                content.AddContent(17, batch.Status);
                content.CloseElement();
                content.OpenElement(18, "span");
                content.AddAttribute(19, "class", "dashboard-tile__value");
                // The test id carries the raw status text, so a status of Paid gives
                // dashboard-payout-status-Paid.
                content.AddAttribute(20, "data-testid", "dashboard-payout-status-" + batch.Status);
                content.AddContent(21, batch.Count);
                content.CloseElement();
                content.CloseElement();
            }
            // The date tile sits inside the same tiles container after the status tiles and is
            // skipped when no date is present.
            if (_data.LatestBatchDate is { } latest)
            {
                content.OpenElement(22, "div");
                content.AddAttribute(23, "class", "dashboard-tile");
                content.OpenElement(24, "span");
                content.AddAttribute(25, "class", "dashboard-tile__label");
                content.AddContent(26, L["Dashboard_LatestBatchDate"]);
                content.CloseElement();
                content.OpenElement(27, "span");
                content.AddAttribute(28, "class", "dashboard-tile__value");
                content.AddAttribute(29, "data-testid", "dashboard-latest-batch-date");
                // Fixed pattern: four-digit year, two-digit month and two-digit day, separated by
                // hyphens.
                content.AddContent(30, latest.ToString("yyyy-MM-dd"));
                content.CloseElement();
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private RenderFragment FooterFragment => __builder =>
    {
        __builder.OpenElement(0, "a");
        __builder.AddAttribute(1, "class", "dashboard-card__link");
        __builder.AddAttribute(2, "href", "/management/revenue-share/reconciliation");
        __builder.AddContent(3, L["Dashboard_ViewReconciliation"]);
        __builder.CloseElement();
    };

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once, after the first render, so the Loading state is painted before the request is
        // made.
        if (!firstRender || _loadStarted) return;
        _loadStarted = true;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _state = DashboardCardState.Loading;
        // Rendering before the await lets a retry show the Loading state instead of the old result
        // or error.
        await InvokeAsync(StateHasChanged);
        try
        {
            var data = await Api.GetDashboardRevenueSnapshotAsync();
            _data = data;
            _state = data is null ? DashboardCardState.Empty : DashboardCardState.Loaded;
        }
        catch
        {
            _data = null;
            _state = DashboardCardState.Failed;
        }
        await InvokeAsync(StateHasChanged);
    }
}
