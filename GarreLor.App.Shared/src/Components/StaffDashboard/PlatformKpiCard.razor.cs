/*
 * Fetches the analytics overview after the card's first render and shows five platform totals as
 * tiles inside DashboardCard, with a footer link to the analytics page. LoadAsync owns _state and
 * _data, is reused by the retry button, and re-renders once before and once after the API call.
 * DashboardCard decides from _state whether the skeleton, the error view, or the body and footer
 * appear.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// The default-window platform-wide KPI card on /management
/// — visits, unique sessions/users, finished stories, and pages read — with a
/// &quot;view analytics&quot; footer link to the fuller <c>/management/analytics</c>
/// page for an arbitrary date window.
/// </summary>
public class PlatformKpiCard : ComponentBase
{
    [Inject] private IStringLocalizer<StaffDashboardResource> L { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    private DashboardCardState _state;
    private GarreLor.Shared.DTOs.AnalyticsOverviewDto? _data;
    private bool _loadStarted;

    /// <summary>
    /// A new delegate is created each time this property is read. DashboardCard renders it only
    /// outside Loading and Failed, so the link appears whenever the body does, including the Empty
    /// state.
    /// </summary>
    private RenderFragment FooterFragment => builder =>
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "dashboard-card__link");
        builder.AddAttribute(2, "href", "/management/analytics");
        builder.AddContent(3, L["Dashboard_ViewAnalytics"].Value);
        builder.CloseElement();
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DashboardCard>(0);
        builder.AddComponentParameter(1, nameof(DashboardCard.Title), L["Dashboard_PlatformKpi_Title"].Value);
        builder.AddComponentParameter(2, nameof(DashboardCard.TestId), "dashboard-card-platform-kpi");
        builder.AddComponentParameter(3, nameof(DashboardCard.State), _state);
        builder.AddComponentParameter(4, nameof(DashboardCard.OnRetry), EventCallback.Factory.Create(this, LoadAsync));
        // The footer is passed before ChildContent, but DashboardCard always places the footer
        // below the body, so this order does not change the layout.
        builder.AddComponentParameter(5, nameof(DashboardCard.Footer), FooterFragment);
        builder.AddComponentParameter(6, nameof(DashboardCard.ChildContent), (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // Also reached in the Empty state, where the body renders but holds no tiles.
        if (_data is null) { return; }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dashboard-tiles");
        RenderTile(builder, 2, "Dashboard_Visits", "dashboard-visits", _data.TotalVisits);
        builder.AddMarkupContent(3, "\n");
        RenderTile(builder, 4, "Dashboard_UniqueSessions", "dashboard-unique-sessions", _data.UniqueSessions);
        builder.AddMarkupContent(5, "\n");
        RenderTile(builder, 6, "Dashboard_UniqueUsers", "dashboard-unique-users", _data.UniqueUsers);
        builder.AddMarkupContent(7, "\n");
        RenderTile(builder, 8, "Dashboard_FinishedStories", "dashboard-finished-stories", _data.FinishedStories);
        builder.AddMarkupContent(9, "\n");
        RenderTile(builder, 10, "Dashboard_PagesRead", "dashboard-pages-read", _data.PagesRead);
        builder.CloseElement();
    }

    private void RenderTile(RenderTreeBuilder builder, int sequence, string labelKey, string testId, object? value)
    {
        // The region keeps the inner numbers 0 to 9 local to this tile, so the five calls reuse
        // them while the outer 2 to 10 tell the tiles apart.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dashboard-tile");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "dashboard-tile__label");
        builder.AddContent(4, L[labelKey].Value);
        builder.CloseElement();

        builder.AddMarkupContent(5, "\n");

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "dashboard-tile__value");
        builder.AddAttribute(8, "data-testid", testId);
        builder.AddContent(9, value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag and firstRender together limit the automatic load to a single run; retries go
        // straight to LoadAsync.
        if (!firstRender || _loadStarted) { return; }
        _loadStarted = true;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Rendering Loading before the await swaps the error view for the skeleton as soon as
        // retry is pressed.
        _state = DashboardCardState.Loading;
        await InvokeAsync(StateHasChanged);
        try
        {
            _data = await Api.GetAnalyticsOverviewAsync();
            _state = _data is null ? DashboardCardState.Empty : DashboardCardState.Loaded;
        }
        catch
        {
            // Any exception drops the old overview and marks the card Failed, which shows the
            // retry button.
            _data = null;
            _state = DashboardCardState.Failed;
        }
        await InvokeAsync(StateHasChanged);
    }
}
