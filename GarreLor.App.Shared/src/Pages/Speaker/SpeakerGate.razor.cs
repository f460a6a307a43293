using GarreLor.App.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Speaker;

/// <summary>
/// Speaker-authorization gate for the professional-speaker surfaces. It admits the subtree
/// only when the user is signed in AND holds the <c>Speaker</c> role; otherwise it renders a
/// calm "Not authorized" state with a way back to the profile.
/// <para>
/// The role is read from <see cref="IAuthState.CurrentUser"/> <c>Roles</c> and refreshed on
/// <see cref="IAuthState.OnAuthChanged"/>, so roles granted right after a login take effect
/// without a full reload.
/// </para>
/// </summary>
public class SpeakerGate : ComponentBase, IDisposable
{
    [Inject]
    private IAuthState AuthState { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IStringLocalizer<SpeakersResource> L { get; set; } = null!;

    /// <summary>The gated content, rendered only for a signed-in user holding the Speaker role.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Defaults to false, so nothing gated renders until Refresh has passed it.
    /// </summary>
    private bool _isAllowed;

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        // Evaluated before subscribing, so the first render already reflects the current sign-in
        // state.
        Refresh();
        // Unsubscribed in Dispose; without that, the auth-state service would keep a disposed gate
        // alive and keep calling it.
        AuthState.OnAuthChanged += HandleAuthChanged;
    }

    private void HandleAuthChanged()
    {
        Refresh();
        // The event may come from outside the renderer's sync context, so the re-render is
        // marshalled through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Re-evaluates Speaker permission from the identity snapshot on
    /// <see cref="IAuthState.CurrentUser"/>.
    /// </summary>
    private void Refresh()
    {
        var roles = AuthState.CurrentUser?.Roles;
        // All three must hold: a signed-in user with null Roles is denied, and the role match is
        // exact and case-sensitive, so "speaker" does not match.
        _isAllowed = AuthState.IsLoggedIn
                     && roles is not null
                     && roles.Contains("Speaker", StringComparer.Ordinal);
    }

    /// <summary>
    /// Renders the gated content for an authorized Speaker, or the calm "Not authorized"
    /// state (with a back-to-profile action) otherwise.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (_isAllowed)
        {
            __builder.AddContent(0, ChildContent);
        }
        else
        {
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "developer-gate");
            __builder.AddAttribute(3, "data-testid", "speaker-gate-denied");
            __builder.OpenElement(4, "h1");
            __builder.AddAttribute(5, "class", "developer-gate__title");
            __builder.AddContent(6, ((IStringLocalizer)L)["Gate_NotAuthorizedTitle"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n        ");
            __builder.OpenElement(8, "p");
            __builder.AddAttribute(9, "class", "developer-gate__message");
            __builder.AddContent(10, ((IStringLocalizer)L)["Gate_NotAuthorizedMessage"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n        ");
            __builder.OpenElement(12, "button");
            __builder.AddAttribute(13, "class", "os-btn os-btn-outline");
            __builder.AddAttribute(14, "type", "button");
            __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, unregisterActionClicked));
            __builder.AddContent(16, ((IStringLocalizer)L)["Gate_BackToProfile"]);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    void unregisterActionClicked()
    {
        // A client-side navigation with no reload, unlike the onboarding redirect.
        Navigation.NavigateTo("/profile", forceLoad: false);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        AuthState.OnAuthChanged -= HandleAuthChanged;
    }
}
