// Stand-in for Auth0.OidcClient's Auth0ClientOptions (the Auth0.OidcClient package is not served here): the members
// GarreLor.App sets.
using Duende.IdentityModel.OidcClient.Browser;

namespace Auth0.OidcClient;

public class Auth0ClientOptions
{
    /// <summary>The tenant domain; tokens are issued as https://{Domain}/.</summary>
    public string? Domain { get; set; }

    public string? ClientId { get; set; }

    public string Scope { get; set; } = "openid profile email";

    public string? RedirectUri { get; set; }

    public string? PostLogoutRedirectUri { get; set; }

    /// <summary>
    /// The app's browser for the hosted login page. The stand-in shows no login page (it signs in as the user its
    /// settings file describes), so it never opens this browser.
    /// </summary>
    public IBrowser? Browser { get; set; }

    /// <summary>
    /// The settings file that describes the user to sign in as. When null, the path comes from the
    /// AUTH0_SIGNIN_USER_FILE environment variable, else signin-user.json next to the app.
    /// </summary>
    public string? SignInUserFile { get; set; }
}
