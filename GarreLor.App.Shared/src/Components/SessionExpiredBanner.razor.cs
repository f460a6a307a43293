/*
 * Shows an alert asking the signed-in user to log in again after their session expires.
 * OnInitialized subscribes to the expiry state's Expired event and also checks whether the current
 * user's sub has already expired. Either path sets _show, and the event path also schedules a
 * re-render. BuildRenderTree draws the alert only while _show is true and the user is logged in,
 * and Dispose removes the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

public class SessionExpiredBanner : ComponentBase, IDisposable
{
    private const string ScopeAttribute = "b-d5w2kpxymf";

    [Inject]
    private ISessionExpiryState SessionExpiry
    {
        get; set;
    } = default!;

    [Inject]
    private IAuthState AuthState
    {
        get; set;
    } = default!;

    [Inject]
    private IStringLocalizer<SessionExpiredResource> L
    {
        get; set;
    } = default!;

    /// <summary>
    /// Set on expiry and never cleared in this class, so once shown the alert stays until disposal
    /// or sign-out.
    /// </summary>
    private bool _show;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Hidden or signed out means nothing is emitted, not even the outer div.
        if (!_show || !AuthState.IsLoggedIn)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "session-expired");
        builder.AddAttribute(2, "role", "alert");
        builder.AddAttribute(3, "aria-live", "assertive");
        builder.AddAttribute(4, ScopeAttribute);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "session-expired__inner");
        builder.AddAttribute(7, ScopeAttribute);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "session-expired__text");
        builder.AddAttribute(10, ScopeAttribute);

        builder.OpenElement(11, "strong");
        builder.AddAttribute(12, "class", "session-expired__title");
        builder.AddAttribute(13, ScopeAttribute);
        builder.AddContent(14, L["Title"].Value);
        builder.CloseElement();

        builder.AddMarkupContent(15, "\r\n                ");

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "session-expired__message");
        builder.AddAttribute(18, ScopeAttribute);
        builder.AddContent(19, L["Message"].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(20, "\r\n            ");

        builder.OpenElement(21, "a");
        builder.AddAttribute(22, "class", "session-expired__action");
        // Re-login is a plain navigation to the logout endpoint, not a component event.
        builder.AddAttribute(23, "href", "/Account/Logout");
        builder.AddAttribute(24, ScopeAttribute);
        builder.AddContent(25, L["ReLogin"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Subscribing before the IsExpired check means an expiry raised in between still reaches
        // the handler.
        SessionExpiry.Expired += OnExpired;

        // Pick up an expiry fired before this banner mounted so a user who is
        // already signed in still sees the prompt.
        if (SessionExpiry.IsExpired(AuthState.CurrentUser?.Sub))
        {
            _show = true;
        }
    }

    private void OnExpired(string sub)
    {
        // Without this guard, a null sub would equal the null Sub of an absent user and show the
        // alert.
        if (string.IsNullOrEmpty(sub))
        {
            return;
        }

        // Only react to the signed-in user's own expiry.
        if (!string.Equals(sub, AuthState.CurrentUser?.Sub, StringComparison.Ordinal))
        {
            return;
        }

        _show = true;
        // The event may be raised outside the renderer's context, so the re-render is marshalled
        // through InvokeAsync and deliberately not awaited.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Unhooking keeps the event from calling into this component after disposal.
        SessionExpiry.Expired -= OnExpired;
    }
}
