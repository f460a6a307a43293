/*
 * Runs the sign-up page with the same flow as sign-in: a visitor who is already logged in is
 * redirected to /home, the web form factor goes to the server login endpoint with a signup screen
 * hint, and other form factors await the auth state's login with a "signup" argument. On failure
 * the page shows the sign-up error resource, or the unreachable text, and sets the blocked flag
 * from the last failure kind; this handler sends no telemetry.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Auth;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Auth;

/// <summary>
/// Code-behind for the SignUp page (<c>/signup</c>).
/// </summary>
public partial class SignUp : ComponentBase
{
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Resources.AuthResource> L { get; set; } = default!;
    [Inject] private IAppleSignInService AppleSignInService { get; set; } = default!;
    [Inject] private ILogger<SignUp> Logger { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IFormFactor FormFactor { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    private bool _isLoading;
    private string? _errorMessage;
    private bool _accountBlocked;

    private bool _appleFirst => FormFactor.GetFormFactor() != "Web"
                                && AppleSignInService.IsSupported;

    protected override void OnInitialized()
    {
        if (AuthState.IsLoggedIn)
        {
            Logger.LogInformation(
                "SignUp: already-authenticated visitor on /signup — redirecting to /home.");
            Navigation.NavigateTo("/home", forceLoad: false, replace: false);
        }
    }

    private async Task HandleSignUp()
    {
        _isLoading = true;
        _errorMessage = null;
        _accountBlocked = false;
        // Rendering before the first await lets the loading state show while the login call is
        // pending.
        StateHasChanged();
        try
        {
            // Web: fall back to existing server-hosted OIDC endpoint with signup hint.
            if (FormFactor.GetFormFactor() == "Web")
            {
                // The signup hint travels as a query value to the server endpoint; forceLoad is
                // needed because that endpoint is not a component route.
                Navigation.NavigateTo("/Account/Login?screenHint=signup&returnUrl=/home", forceLoad: true);
                return;
            }

            // Passing "signup" is how this page asks for account creation where sign-in calls the
            // same method with no argument.
            await AuthState.LoginAsync("signup");

            // `_errorMessage` is set for every non-success path.
            if (AuthState.IsLoggedIn)
            {
                Navigation.NavigateTo("/home", forceLoad: false, replace: false);
                return;
            }

            // Example: AccountBlocked sets the blocked flag with the SignUp_Error text;
            // Unreachable gives Auth_Unreachable with the flag false.
            _accountBlocked = AuthState.LastLoginFailure == LoginFailureKind.AccountBlocked;
            _errorMessage = AuthState.LastLoginFailure == LoginFailureKind.Unreachable
                ? L["Auth_Unreachable"]
                : L["SignUp_Error"];

            return;
        }
        catch (Exception ex)
        {
            _errorMessage = L["SignUp_Error"];
            Logger.LogError(ex, "SignUp.HandleSignUp: AuthState.LoginAsync threw — caught at UI layer.");
            return;
        }
        finally
        {
            // Runs after every return above, so the loading flag is cleared on success, failure
            // and exception alike.
            _isLoading = false;
        }
    }
}
