// Stand-in for Auth0.OidcClient's Auth0Client (the Auth0.OidcClient package is not served here).
// LoginAsync signs in as the user that a settings file describes: a JSON object whose properties become the claims of
// the tokens (string, number, bool, or an array for several values of one claim; "sub" is required), e.g.
//   { "sub": "auth0|reader1", "name": "Ada Reader", "email": "ada@example.com",
//     "https://claims.garrelor.com/role": ["Writer"], "expires_in": 3600 }
// ("expires_in", seconds, sets the token lifetime and is no claim; default one hour). The file's path is
// Auth0ClientOptions.SignInUserFile, else the AUTH0_SIGNIN_USER_FILE environment variable, else signin-user.json next
// to the app. The tokens are unsigned JWTs (alg "none"). The served Duende OidcClient runs its own code flow against
// an in-process authorize step and token endpoint, so LoginResult and RefreshTokenResult are its real results;
// nothing goes over the network.
using Duende.IdentityModel.Client;
using Duende.IdentityModel.Jwk;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Duende.IdentityModel.OidcClient.Results;

namespace Auth0.OidcClient;

public class Auth0Client
{
    private readonly Duende.IdentityModel.OidcClient.OidcClient _oidcClient;
    private readonly SignInUserFile _userFile;

    public Auth0Client(Auth0ClientOptions options)
    {
        _userFile = new SignInUserFile(options.SignInUserFile);
        var issuer = $"https://{options.Domain}/";
        var tokenEndpoint = issuer + "oauth/token";
        var redirectUri = string.IsNullOrWhiteSpace(options.RedirectUri) ? "http://127.0.0.1/callback" : options.RedirectUri;
        _oidcClient = new Duende.IdentityModel.OidcClient.OidcClient(new OidcClientOptions
        {
            Authority = issuer,
            ClientId = options.ClientId ?? "",
            Scope = options.Scope,
            RedirectUri = redirectUri,
            PostLogoutRedirectUri = options.PostLogoutRedirectUri,
            ProviderInformation = new ProviderInformation
            {
                IssuerName = issuer,
                AuthorizeEndpoint = issuer + "authorize",
                TokenEndpoint = tokenEndpoint,
                KeySet = new JsonWebKeySet(),
            },
            Browser = new InProcessAuthorizeStep(),
            BackchannelHandler = new InProcessTokenEndpoint(_userFile, issuer, options.ClientId ?? "", options.Scope),
            IdentityTokenValidator = new NoValidationIdentityTokenValidator(),
            DisablePushedAuthorization = true,
            LoadProfile = false,
        });
    }

    public async Task<LoginResult> LoginAsync(
        IDictionary<string, string>? extraParameters = null,
        CancellationToken cancellationToken = default)
    {
        if (!_userFile.Exists)
        {
            return new LoginResult(
                "access_denied",
                $"No sign-in user: the settings file '{_userFile.Path}' does not exist.");
        }

        var request = new LoginRequest
        {
            FrontChannelExtraParameters = new Parameters(extraParameters ?? new Dictionary<string, string>()),
        };
        return await _oidcClient.LoginAsync(request, cancellationToken).ConfigureAwait(false);
    }

    public Task<RefreshTokenResult> RefreshTokenAsync(
        string refreshToken,
        IDictionary<string, string>? additionalParameters = null,
        CancellationToken cancellationToken = default) =>
        _oidcClient.RefreshTokenAsync(
            refreshToken,
            new Parameters(additionalParameters ?? new Dictionary<string, string>()),
            cancellationToken: cancellationToken);

    /// <summary>
    /// Ends the session at the provider. The stand-in keeps no provider session (its tokens live only with the app),
    /// so there is nothing to end and the logout succeeds.
    /// </summary>
    public Task<BrowserResultType> LogoutAsync(
        bool federated = false,
        IDictionary<string, string>? extraParameters = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(BrowserResultType.Success);
    }
}
