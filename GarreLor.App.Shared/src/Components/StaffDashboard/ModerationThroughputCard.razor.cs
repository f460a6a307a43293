/*
 * Fetches moderation-throughput figures after the card's first render and shows them inside
 * DashboardCard as six tiles. Reports decided and tickets resolved each get two windows, followed
 * by the age of the oldest open report and the oldest open ticket. LoadAsync drives _state and
 * _data, is shared by the first-render hook and the retry button, and re-renders before and after
 * the API call. RenderTile builds each label from a metric key plus an optional window key, and
 * AgeLabel turns an oldest-open timestamp into localized day-count text.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// The moderation-throughput card on /management: reports decided and tickets
/// resolved over the last 7 and 30 days, plus how old the oldest still-open report
/// and the oldest still-open ticket are — the two numbers a growing backlog shows
/// up in first even when the counts above it still look low.
/// </summary>
public class ModerationThroughputCard : ComponentBase
{
    [Inject] private IStringLocalizer<StaffDashboardResource> L { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    private DashboardCardState _state;
    private GarreLor.Shared.DTOs.DashboardModerationThroughputDto? _data;
    private bool _loadStarted;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DashboardCard>(0);
        builder.AddComponentParameter(1, nameof(DashboardCard.Title), L["Dashboard_Throughput_Title"].Value);
        builder.AddComponentParameter(2, nameof(DashboardCard.TestId), "dashboard-card-moderation-throughput");
        builder.AddComponentParameter(3, nameof(DashboardCard.State), _state);
        builder.AddComponentParameter(4, nameof(DashboardCard.OnRetry), EventCallback.Factory.Create(this, LoadAsync));
        builder.AddComponentParameter(5, nameof(DashboardCard.ChildContent), (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // A null _data also occurs in the Empty state, where DashboardCard still renders the body,
        // so the body stays blank.
        if (_data is null) { return; }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dashboard-tiles");
        RenderTile(builder, 2, "Dashboard_ReportsDecided", "Dashboard_Last7Days", "dashboard-reports-decided-7d", _data.ReportsDecided7d);
        builder.AddMarkupContent(3, "\n");
        RenderTile(builder, 4, "Dashboard_ReportsDecided", "Dashboard_Last30Days", "dashboard-reports-decided-30d", _data.ReportsDecided30d);
        builder.AddMarkupContent(5, "\n");
        RenderTile(builder, 6, "Dashboard_TicketsResolved", "Dashboard_Last7Days", "dashboard-tickets-resolved-7d", _data.TicketsResolved7d);
        builder.AddMarkupContent(7, "\n");
        RenderTile(builder, 8, "Dashboard_TicketsResolved", "Dashboard_Last30Days", "dashboard-tickets-resolved-30d", _data.TicketsResolved30d);
        builder.AddMarkupContent(9, "\n");
        // Age tiles pass no window key and get a string from AgeLabel instead of a number. The day
        // count is truncated: a report opened 36 hours ago gives TotalDays 1.5, which becomes 1.
        // With no open report, the none-open text is shown instead.
        RenderTile(builder, 10, "Dashboard_OldestOpenReport", null, "dashboard-oldest-open-report", AgeLabel(_data.OldestOpenReportUtc));
        builder.AddMarkupContent(11, "\n");
        RenderTile(builder, 12, "Dashboard_OldestOpenTicket", null, "dashboard-oldest-open-ticket", AgeLabel(_data.OldestOpenTicketUtc));
        builder.CloseElement();
    }

    /// <summary>
    /// Value is typed object so the numeric count tiles and the string age tiles can share one
    /// method.
    /// </summary>
    private void RenderTile(RenderTreeBuilder builder, int sequence, string labelKey, string? windowKey, string testId, object? value)
    {
        // Each call opens its own region, so the inner sequence numbers restart at 0 per tile
        // while the caller's 2 to 12 keep tiles distinct.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dashboard-tile");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "dashboard-tile__label");
        builder.AddContent(4, L[labelKey].Value);
        // With a window key the label reads metric text, a dash, then window text; without one,
        // only the metric text appears.
        if (windowKey is not null)
        {
            builder.AddMarkupContent(5, " — ");
            builder.AddContent(6, L[windowKey].Value);
        }
        builder.CloseElement();

        builder.AddMarkupContent(7, "\n");

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "dashboard-tile__value");
        builder.AddAttribute(10, "data-testid", testId);
        builder.AddContent(11, value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loads exactly once after the first render; later renders and retries never pass this
        // check.
        if (!firstRender || _loadStarted) { return; }
        _loadStarted = true;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Showing the skeleton before awaiting the API lets a retry leave the error view
        // immediately.
        _state = DashboardCardState.Loading;
        await InvokeAsync(StateHasChanged);
        try
        {
            _data = await Api.GetDashboardModerationThroughputAsync();
            _state = _data is null ? DashboardCardState.Empty : DashboardCardState.Loaded;
        }
        catch
        {
            // Any failure clears _data, so a retry that fails never leaves the previous figures on
            // screen.
            _data = null;
            _state = DashboardCardState.Failed;
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary><c>Dashboard_DaysOld</c>'s wording for an optional oldest-first timestamp, or the &quot;none open&quot; copy when there isn't one.</summary>
    private string AgeLabel(DateTime? oldestUtc) => oldestUtc is null
        ? L["Dashboard_NoneOpen"]
        : L["Dashboard_DaysOld", (int)(DateTime.UtcNow - oldestUtc.Value).TotalDays];
}
