/*
 * Fetches the moderation-queue counts from the API once the card has first rendered, keeps them in
 * _data with a matching _state, and hands both to DashboardCard, which picks the skeleton, the
 * error view or the body that RenderBody builds. LoadAsync is the one load path, used both by
 * OnAfterRenderAsync and by the card's retry button, and each run re-renders once before the
 * request and once after it. RenderBody then draws either an all-clear line or three link tiles
 * through RenderTile.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// The &quot;what needs my attention right now&quot; card on /management: open
/// reports, support tickets awaiting a staff reply, and
/// pending community voices — three live counts, each linked to its own
/// page. Loads its own data after the first render.
/// </summary>
public class ModerationQueueCard : ComponentBase
{
    [Inject] private IStringLocalizer<StaffDashboardResource> L { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    /// <summary>
    /// Set only by LoadAsync. DashboardCard shows the body for any value other than Loading or
    /// Failed, so Empty yields an empty body because _data is null then.
    /// </summary>
    private DashboardCardState _state;
    private GarreLor.Shared.DTOs.DashboardModerationQueueDto? _data;
    /// <summary>
    /// Keeps the first-render load from starting twice; the retry callback calls LoadAsync directly
    /// and does not check this flag.
    /// </summary>
    private bool _loadStarted;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DashboardCard>(0);
        builder.AddComponentParameter(1, nameof(DashboardCard.Title), L["Dashboard_ModerationQueue_Title"].Value);
        builder.AddComponentParameter(2, nameof(DashboardCard.TestId), "dashboard-card-moderation-queue");
        builder.AddComponentParameter(3, nameof(DashboardCard.State), _state);
        builder.AddComponentParameter(4, nameof(DashboardCard.OnRetry), EventCallback.Factory.Create(this, LoadAsync));
        // The method group is read at render time, so every re-render triggered by LoadAsync draws
        // the latest _data.
        builder.AddComponentParameter(5, nameof(DashboardCard.ChildContent), (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        if (_data is null) { return; }

        // Only when all three counts are zero (0/0/0) does the card show the all-clear line; a
        // single non-zero count such as 0/2/0 shows all three tiles, zeros included.
        if (_data.OpenReports == 0 && _data.TicketsAwaitingStaff == 0 && _data.PendingSharedVoices == 0)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "dashboard-card__all-clear");
            builder.AddAttribute(2, "data-testid", "dashboard-moderation-all-clear");
            builder.AddContent(3, L["Dashboard_AllClear"].Value);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dashboard-tiles");
        RenderTile(builder, 6, "/moderation/reports", "Dashboard_OpenReports", "dashboard-open-reports", _data.OpenReports);
        builder.AddMarkupContent(7, "\n");
        RenderTile(builder, 8, "/moderation/tickets", "Dashboard_TicketsAwaitingStaff", "dashboard-tickets-awaiting-staff", _data.TicketsAwaitingStaff);
        builder.AddMarkupContent(9, "\n");
        RenderTile(builder, 10, "/management/shared-voices", "Dashboard_PendingSharedVoices", "dashboard-pending-shared-voices", _data.PendingSharedVoices);
        builder.CloseElement();
    }

    private void RenderTile(RenderTreeBuilder builder, int sequence, string href, string labelKey, string testId, object? value)
    {
        // A region gives each tile its own sequence space, so the inner numbers 0 to 10 can repeat
        // across the three calls while the outer 6, 8 and 10 keep the tiles apart for diffing.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "dashboard-tile");
        builder.AddAttribute(2, "href", href);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "dashboard-tile__label");
        builder.AddContent(5, L[labelKey].Value);
        builder.CloseElement();

        builder.AddMarkupContent(6, "\n");

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "dashboard-tile__value");
        builder.AddAttribute(9, "data-testid", testId);
        builder.AddContent(10, value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || _loadStarted) { return; }
        _loadStarted = true;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Loading is rendered before the await, so a retry replaces the error view with the
        // skeleton at once.
        _state = DashboardCardState.Loading;
        await InvokeAsync(StateHasChanged);
        try
        {
            _data = await Api.GetDashboardModerationQueueAsync();
            _state = _data is null ? DashboardCardState.Empty : DashboardCardState.Loaded;
        }
        catch
        {
            // Any exception ends in Failed with the data cleared, so no stale counts are left for
            // RenderBody to show.
            _data = null;
            _state = DashboardCardState.Failed;
        }
        await InvokeAsync(StateHasChanged);
    }
}
