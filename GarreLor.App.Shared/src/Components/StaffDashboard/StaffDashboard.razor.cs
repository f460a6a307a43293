using GarreLor.App.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Authorization;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// The staff welcome page (D-24..D-30): a role-gated, server-driven card grid. Each card
/// mounts only for a viewer holding one of its policies (PolicyRoleMap, the same source of
/// truth the server enforces), so the client gating is convenience only — every card's data
/// endpoint enforces for real, which is why a role *change* refetches the cards rather than
/// merely hiding them. Auth is mid-flight at first render and auth state changes later with
/// no navigation, so the flags are recomputed in OnInitialized AND OnAuthChanged (research §3).
///
/// Two non-negotiable rules live here. Every count on every card is independent nullable
/// data: a failed sub-fetch renders as "unable to load", never as a genuine zero. All counts
/// are capped, ordered-list lengths, never Total/Skip (P-13) — the website dashboard's
/// "Total=true" footgun is the exact contamination these cards must not repeat.
/// </summary>
public class StaffDashboard : ComponentBase, IDisposable
{
    [Inject] private IStringLocalizer<StaffDashboardResource> L { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    private bool _canModerate;
    private bool _canManageVoice;
    private bool _canManageBilling;
    private bool _canViewAnalytics;

    private bool _isDeveloper;

    /// <summary>
    /// The grid order follows the fixed sequence numbers 6 to 12. Each card is mounted only while
    /// its flag is true, and removing it disposes that instance.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "staff-dashboard");
        builder.AddAttribute(2, "data-testid", "staff-dashboard");
        builder.AddAttribute(3, "aria-label", L["Dashboard_Title"].Value);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "staff-dashboard__grid");
        if (_canModerate)
        {
            builder.OpenComponent<ModerationQueueCard>(6);
            builder.CloseComponent();
            builder.OpenComponent<ModerationThroughputCard>(7);
            builder.CloseComponent();
        }
        if (_canManageVoice)
        {
            builder.OpenComponent<VoiceQueueCard>(8);
            builder.CloseComponent();
        }
        if (_canManageBilling)
        {
            builder.OpenComponent<RevenueQueueCard>(9);
            builder.CloseComponent();
            builder.OpenComponent<RevenueSnapshotCard>(10);
            builder.CloseComponent();
        }
        if (_canViewAnalytics)
        {
            builder.OpenComponent<PlatformKpiCard>(11);
            builder.CloseComponent();
        }
        if (_isDeveloper)
        {
            builder.OpenComponent<SystemHealthCard>(12);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The flags are computed before the first render and before subscribing, so the first
        // render already uses the auth state as it stands at that moment.
        Refresh();
        AuthState.OnAuthChanged += HandleAuthChanged;
    }

    /// <summary>
    /// One PolicyRoleMap.IsAuthorized evaluation per card — the same arithmetic the server's
    /// [Authorize(Policy = ...)] runs against the viewer's role set, so a card renders exactly
    /// when its data endpoint would return genuine content rather than 403.
    /// </summary>
    private void Refresh()
    {
        // Roles may be null before sign-in. The logged check ensures no card mounts for an
        // anonymous viewer, whatever IsAuthorized returns for null roles.
        var roles = AuthState.CurrentUser?.Roles;
        var logged = AuthState.IsLoggedIn;
        _canModerate = logged && PolicyRoleMap.IsAuthorized("Community.Manage", roles);
        _canManageVoice = logged && PolicyRoleMap.IsAuthorized("Voice.Manage", roles);
        _canManageBilling = logged && PolicyRoleMap.IsAuthorized("Billing.Manage", roles);
        _canViewAnalytics = logged && PolicyRoleMap.IsAuthorized("Analytics.View", roles);
        _isDeveloper = logged && PolicyRoleMap.IsAuthorized("Platform.Developer", roles);
    }

    private void HandleAuthChanged()
    {
        // A role change must refetch, not just re-gate: remounted cards run their own
        // OnAfterRenderAsync load against the new viewer.
        Refresh();
        // Auth changes can arrive off the renderer's sync context, so the re-render goes through
        // InvokeAsync. It is fire-and-forget because the event handler returns void.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Unsubscribing stops the shared auth state from keeping this disposed component alive and
        // calling StateHasChanged on it.
        AuthState.OnAuthChanged -= HandleAuthChanged;
    }
}
