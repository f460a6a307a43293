/*
 * Reports which services run a version other than the current release, as a wide card that loads
 * once after the first render and again on retry. LoadAsync fetches the service list, then the
 * runtime flags, and derives _currentRelease, _releaseKnown and the sorted _lagging list in one
 * step; BuildRenderTree only reads those fields. _services doubles as the loaded marker: while it
 * is null the body is empty. The body always shows the release value, then exactly one of four
 * outcomes, checked in order: no services, unknown release, nothing lagging, or the lagging list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// D-40: System health (Platform.Developer) — the release board at a glance,
/// joining the per-service versions with the runtime-flags snapshot for the
/// current release. Every service whose version differs from the declared
/// release is listed as lagging; all services on the release renders the
/// up-to-date line. When no release is declared the lag signal is unknown, so
/// the card says so instead of listing laggers. The card is wide: a
/// per-service release list has to breathe.
/// </summary>
public class SystemHealthCard : ComponentBase
{
    [Inject] private IStringLocalizer<Resources.StaffDashboardResource> L { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    private DashboardCardState _state = DashboardCardState.Loading;
    private IReadOnlyList<ServiceVersionDto>? _services;
    /// <summary>
    /// Holds only services whose version text differs from _currentRelease, already sorted by name;
    /// it stays empty when the release is unknown.
    /// </summary>
    private List<ServiceVersionDto> _lagging = new();
    private string _currentRelease = "";
    private bool _releaseKnown;
    private bool _loadStarted;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DashboardCard>(0);
        builder.AddComponentParameter(1, "Title", L["Dashboard_SystemHealth_Title"].Value);
        builder.AddComponentParameter(2, "TestId", "dashboard-card-system-health");
        builder.AddComponentParameter(3, "State", _state);
        builder.AddComponentParameter(4, "Wide", true);
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
        {
            if (_services is null) return;

            content.OpenElement(7, "div");
            content.AddAttribute(8, "class", "dashboard-card__release");
            content.OpenElement(9, "span");
            content.AddAttribute(10, "class", "dashboard-tile__label");
            content.AddContent(11, L["Dashboard_CurrentRelease"]);
            content.CloseElement();
            content.OpenElement(12, "span");
            content.AddAttribute(13, "class", "dashboard-card__release-value");
            content.AddAttribute(14, "data-testid", "dashboard-current-release");
            content.AddContent(15, _currentRelease);
            content.CloseElement();
            content.CloseElement();

            // The checks run in this order, so an empty service list shows its note even when the
            // release is also unknown.
            if (_services.Count == 0)
            {
                Note(16, "dashboard-card__note", "dashboard-no-service-versions", "Dashboard_NoServiceVersions");
                return;
            }
            if (!_releaseKnown)
            {
                Note(17, "dashboard-card__note", "dashboard-release-unknown", "Dashboard_ReleaseUnknown");
                return;
            }
            if (_lagging.Count == 0)
            {
                Note(18, "dashboard-card__all-clear", "dashboard-services-up-to-date", "Dashboard_ServicesUpToDate");
                return;
            }

            content.OpenElement(19, "ul");
            content.AddAttribute(20, "class", "dashboard-card__services");
            foreach (var service in _lagging)
            {
                content.OpenElement(21, "li");
                content.AddAttribute(22, "class", "dashboard-card__service");
                content.AddAttribute(23, "data-testid", "dashboard-service-" + service.ServiceName);
                // Service names key the list items and must be unique among them, since the
                // renderer rejects duplicate sibling keys.
                content.SetKey(service.ServiceName);
                content.OpenElement(24, "span");
                content.AddAttribute(25, "class", "dashboard-card__service-name");
                content.AddContent(26, service.ServiceName);
                content.CloseElement();
                content.OpenElement(27, "span");
                content.AddAttribute(28, "class", "dashboard-card__service-version");
                content.AddContent(29, service.Version);
                content.CloseElement();
                content.OpenElement(30, "span");
                content.AddAttribute(31, "class", "dashboard-card__service-lag");
                content.AddContent(32, L["Dashboard_ServiceLagging"]);
                content.CloseElement();
                content.CloseElement();
            }
            content.CloseElement();

            // Each call opens a region at its own outer sequence number, so the inner sequence
            // numbers 0 to 3 can repeat across the three call sites without clashing.
            void Note(int sequence, string cssClass, string testId, string textKey)
            {
                content.OpenRegion(sequence);
                content.OpenElement(0, "p");
                content.AddAttribute(1, "class", cssClass);
                content.AddAttribute(2, "data-testid", testId);
                content.AddContent(3, L[textKey]);
                content.CloseElement();
                content.CloseRegion();
            }
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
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
            var services = await Api.GetServiceVersionsAsync();
            // Unlike the other cards, a null reply here counts as Failed, not Empty, and the
            // runtime flags are then not fetched.
            if (services is null)
            {
                _services = null;
                _state = DashboardCardState.Failed;
            }
            else
            {
                // Fetched only after the service list arrives; an exception here also lands in the
                // catch and fails the whole card.
                var runtime = await Api.GetRuntimeFlagsAsync();
                _services = services;
                // A null flags reply or a null release version both leave the release blank, which
                // makes _releaseKnown false.
                _currentRelease = runtime?.CurrentReleaseVersion ?? "";
                _releaseKnown = _currentRelease.Length > 0;
                // Comparison is exact ordinal text, so any difference, whether newer, older, or
                // 1.2 against 1.2.0, counts as lagging. With release 1.2 and services web 1.2, api
                // 1.1 and Worker 1.3, the list is Worker then api, because ordinal order puts
                // upper-case letters before lower-case.
                _lagging = _releaseKnown
                    ? services.Where(s => !string.Equals(s.Version, _currentRelease, StringComparison.Ordinal))
                        .OrderBy(s => s.ServiceName, StringComparer.Ordinal).ToList()
                    : new List<ServiceVersionDto>();
                _state = DashboardCardState.Loaded;
            }
        }
        catch
        {
            // On failure only _services is cleared; the old release and lagging values stay but
            // are not shown, since the body renders nothing while _services is null.
            _services = null;
            _state = DashboardCardState.Failed;
        }
        await InvokeAsync(StateHasChanged);
    }
}
