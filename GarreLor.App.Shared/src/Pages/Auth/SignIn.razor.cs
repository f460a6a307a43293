/*
 * Runs the sign-in page: on initialization a visitor who is already logged in is sent to /home,
 * and the login handler either hands the web form factor to a server-hosted login endpoint with a
 * full page load or awaits the auth state's login on other form factors. The handler resets its
 * loading, error and blocked fields before any await, then fills them from the auth state's last
 * failure kind, or from a caught exception, when no session results. Breadcrumbs and any caught
 * exception are sent to telemetry along the way.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Auth;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Auth;

/// <summary>
/// Code-behind for the SignIn page (<c>/signin</c>).
/// </summary>
public partial class SignIn : ComponentBase
{
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Resources.AuthResource> L { get; set; } = default!;
    [Inject] private IAppleSignInService AppleSignInService { get; set; } = default!;
    // ILogger + IClientTelemetry are consumed by `HandleLogin` so a login
    // attempt (and any AuthState.LoginAsync exception/failure) lands a
    // traceable event in both the runtime logs and telemetry.
    [Inject] private ILogger<SignIn> Logger { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IFormFactor FormFactor { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    private bool _isLoading;
    private string? _errorMessage;
    private bool _accountBlocked;

    /// <summary>
    /// True only off the web form factor and when the Apple service reports support; it is
    /// recomputed on every read, so it follows the current form factor.
    /// </summary>
    private bool _appleFirst => FormFactor.GetFormFactor() != "Web"
                                && AppleSignInService.IsSupported;

    protected override void OnInitialized()
    {
        if (AuthState.IsLoggedIn)
        {
            Logger.LogInformation(
                "SignIn: already-authenticated visitor on /signin — redirecting to /home.");
            // Without forceLoad the redirect stays inside the running app instead of reloading the
            // document.
            Navigation.NavigateTo("/home", forceLoad: false, replace: false);
        }
    }

    private async Task HandleLogin()
    {
        _isLoading = true;
        _errorMessage = null;
        _accountBlocked = false;
        // Rendering before the first await lets the loading state and the cleared error show while
        // the breadcrumb and login calls are pending.
        StateHasChanged();

        await Telemetry.AddBreadcrumbAsync(
            category: "auth.ui",
            message: "SignIn.HandleLogin clicked",
            level: TelemetryLevel.Info,
            data: new Dictionary<string, object?>
            {
                ["formFactor"] = FormFactor.GetFormFactor(),
            });

        try
        {
            // Web: fall back to existing server-hosted OIDC endpoint (full-page
            // round-trip).
            if (FormFactor.GetFormFactor() == "Web")
            {
                // forceLoad is required because the login endpoint is a server route, not a
                // component route; the finally block still clears the loading flag after this
                // return.
                Navigation.NavigateTo("/Account/Login?returnUrl=/home", forceLoad: true);
                return;
            }

            await AuthState.LoginAsync();

            // LoginAsync can return normally without a session, so success is judged by
            // IsLoggedIn, not by the absence of an exception.
            if (AuthState.IsLoggedIn)
            {
                await Telemetry.AddBreadcrumbAsync(
                    category: "auth.ui",
                    message: "SignIn.HandleLogin succeeded — navigating to /home",
                    level: TelemetryLevel.Info);

                Navigation.NavigateTo("/home", forceLoad: false, replace: false);
                return;
            }

            // Login returned without a session. LastLoginFailure discriminates
            // a blocked account, an unreachable backend and other failures so
            // the right copy is shown.
            _accountBlocked = AuthState.LastLoginFailure == LoginFailureKind.AccountBlocked;
            // Example: Unreachable gives the Auth_Unreachable text with the blocked flag false;
            // AccountBlocked gives the generic SignIn_Error text with the blocked flag true; any
            // other kind gives the generic text alone.
            _errorMessage = AuthState.LastLoginFailure == LoginFailureKind.Unreachable
                ? L["Auth_Unreachable"]
                : L["SignIn_Error"];

            await Telemetry.AddBreadcrumbAsync(
                category: "auth.ui",
                message: "SignIn.HandleLogin: AuthState.LoginAsync returned with IsLoggedIn=false — surfacing error to user",
                level: TelemetryLevel.Warning);
        }
        catch (Exception ex)
        {
            // The blocked flag stays false from the reset at the top, so an exception always shows
            // the generic error.
            _errorMessage = L["SignIn_Error"];
            Logger.LogError(ex, "SignIn.HandleLogin: AuthState.LoginAsync threw — caught at UI layer.");
            await Telemetry.CaptureExceptionAsync(
                ex,
                new Dictionary<string, object?>
                {
                    ["auth.stage"] = "signin.razor.handlelogin",
                    ["auth.formfactor"] = FormFactor.GetFormFactor(),
                });
        }
        finally
        {
            // Runs on every exit, including the early returns after navigation and the
            // caught-exception path, so the loading flag is always cleared.
            _isLoading = false;
        }
    }
}
