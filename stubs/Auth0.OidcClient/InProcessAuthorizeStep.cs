// Part of the Auth0.OidcClient stand-in: the authorize step, answered in process instead of by a hosted login page.
// The user is the one the settings file describes, so the step grants at once: it answers the redirect with the
// request's state and a code that carries the request's nonce and audience to the token endpoint.
using System.Buffers.Text;
using System.Text.Json;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.AspNetCore.WebUtilities;

namespace Auth0.OidcClient;

internal sealed class InProcessAuthorizeStep : IBrowser
{
    public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var query = QueryHelpers.ParseQuery(new Uri(options.StartUrl).Query);
        var grant = new AuthorizationGrant(
            Nonce: query.TryGetValue("nonce", out var nonce) ? nonce.ToString() : null,
            Audience: query.TryGetValue("audience", out var audience) ? audience.ToString() : null);
        var code = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(grant));
        var state = query.TryGetValue("state", out var s) ? s.ToString() : "";
        var response = QueryHelpers.AddQueryString(options.EndUrl, new Dictionary<string, string?>
        {
            ["code"] = code,
            ["state"] = state,
        });
        return Task.FromResult(new BrowserResult { ResultType = BrowserResultType.Success, Response = response });
    }
}

internal sealed record AuthorizationGrant(string? Nonce, string? Audience);
