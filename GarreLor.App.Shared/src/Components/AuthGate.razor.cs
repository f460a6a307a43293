/*
 * Shows its child content only to a signed-in user whose roles satisfy the named policy. Anyone
 * else sees a not-authorized card with a button back to the profile page. The decision is
 * recomputed on initialization, on every parameter change, and whenever the auth state raises its
 * change event. The component stays subscribed to that event until it is disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Authorization;

namespace GarreLor.App.Shared.Components;

public class AuthGate : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public string Policy { get; set; } = default!;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string DeniedTestId { get; set; } = "auth-gate-denied";

    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    private bool _isAllowed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_isAllowed)
        {
            builder.AddContent(0, ChildContent);
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "developer-gate");
        builder.AddAttribute(3, "data-testid", DeniedTestId);

        builder.OpenElement(4, "h1");
        builder.AddAttribute(5, "class", "developer-gate__title");
        builder.AddContent(6, L["Developer_NotAuthorizedTitle"].Value);
        builder.CloseElement();

        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "developer-gate__message");
        builder.AddContent(9, L["Developer_NotAuthorizedMessage"].Value);
        builder.CloseElement();

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "os-btn os-btn-outline");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/profile")));
        builder.AddContent(14, L["Developer_BackToProfile"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Refresh();
        AuthState.OnAuthChanged += HandleAuthChanged;
    }

    protected override void OnParametersSet()
    {
        // Policy can change between renders, so the cached decision is refreshed along with it.
        Refresh();
    }

    private void HandleAuthChanged()
    {
        Refresh();
        // The event may fire outside the renderer's context, so the re-render is marshalled
        // through InvokeAsync; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    private void Refresh()
    {
        // A signed-out user is denied before the policy map is consulted; roles are passed as null
        // when there is no current user.
        _isAllowed = AuthState.IsLoggedIn
            && PolicyRoleMap.IsAuthorized(Policy, AuthState.CurrentUser?.Roles);
    }

    public void Dispose()
    {
        // Unsubscribing releases the event's reference to this component.
        AuthState.OnAuthChanged -= HandleAuthChanged;
    }
}
