/*
 * Shows the count of pending re-record requests as a single linked tile in a card that fetches its
 * own data once after the first render and again on retry. LoadAsync sets Loading and re-renders,
 * awaits the voice-queue fetch, then settles on Loaded, Empty for a null reply, or Failed for an
 * exception with _data cleared. BuildRenderTree gives _state to DashboardCard and, once data
 * exists, picks the all-clear line for zero or the tile otherwise.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// D-27: Voice (Voice.Manage) — the pending re-record request tile linking through
/// to /admin/voice-requests; with zero pending it renders the All-clear line (the
/// D-11 queue-drained pattern).
/// </summary>
public class VoiceQueueCard : ComponentBase
{
    [Inject] private IStringLocalizer<Resources.StaffDashboardResource> L { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    private DashboardCardState _state = DashboardCardState.Loading;
    private DashboardVoiceQueueDto? _data;
    private bool _loadStarted;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DashboardCard>(0);
        builder.AddComponentParameter(1, "Title", L["Dashboard_VoiceQueue_Title"].Value);
        builder.AddComponentParameter(2, "TestId", "dashboard-card-voice-queue");
        builder.AddComponentParameter(3, "State", _state);
        // Retry reruns LoadAsync, which resets the card to Loading before the new request.
        builder.AddComponentParameter(4, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            if (_data is null) return;

            // Only an exact zero triggers all-clear; any other value, including a negative one,
            // renders the tile with that number.
            if (_data.PendingReRecordRequests == 0)
            {
                content.OpenElement(6, "p");
                content.AddAttribute(7, "class", "dashboard-card__all-clear");
                content.AddAttribute(8, "data-testid", "dashboard-voice-all-clear");
                content.AddContent(9, L["Dashboard_AllClear"]);
                content.CloseElement();
                return;
            }

            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "dashboard-tiles");
            content.OpenElement(12, "a");
            content.AddAttribute(13, "class", "dashboard-tile");
            content.AddAttribute(14, "href", "/admin/voice-requests");
            content.OpenElement(15, "span");
            content.AddAttribute(16, "class", "dashboard-tile__label");
            content.AddContent(17, L["Dashboard_PendingReRecordRequests"]);
            content.CloseElement();
            content.OpenElement(18, "span");
            content.AddAttribute(19, "class", "dashboard-tile__value");
            content.AddAttribute(20, "data-testid", "dashboard-pending-rerecord");
            content.AddContent(21, _data.PendingReRecordRequests);
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once after the first render, so the Loading card paints before the request starts.
        if (!firstRender || _loadStarted) return;
        _loadStarted = true;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _state = DashboardCardState.Loading;
        // Re-rendering before the await is what makes a retry show Loading instead of the previous
        // outcome.
        await InvokeAsync(StateHasChanged);
        try
        {
            var data = await Api.GetDashboardVoiceQueueAsync();
            _data = data;
            _state = data is null ? DashboardCardState.Empty : DashboardCardState.Loaded;
        }
        catch
        {
            // Clearing _data keeps an earlier count from rendering after a failed reload.
            _data = null;
            _state = DashboardCardState.Failed;
        }
        await InvokeAsync(StateHasChanged);
    }
}
