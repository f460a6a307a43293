// Part of the Auth0.OidcClient stand-in: the token endpoint, answered in process (the OidcClient's back channel).
// An authorization code or a refresh token is exchanged for unsigned tokens of the user the settings file describes.
// A refresh token names its user; it is refused once the settings file describes another user or none.
using System.Buffers.Text;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace Auth0.OidcClient;

internal sealed class InProcessTokenEndpoint(SignInUserFile userFile, string issuer, string clientId, string scope)
    : HttpMessageHandler
{
    private const string RefreshTokenPrefix = "stub-rt.";

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (request.Method != HttpMethod.Post || request.Content is null)
            return Error(HttpStatusCode.MethodNotAllowed, "invalid_request", "The token endpoint takes a form POST.");

        var form = QueryHelpers.ParseQuery(await request.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
        var grantType = form.TryGetValue("grant_type", out var g) ? g.ToString() : "";
        string? nonce = null;
        string? audience = form.TryGetValue("audience", out var a) ? a.ToString() : null;
        string? requiredSub = null;

        switch (grantType)
        {
            case "authorization_code":
                AuthorizationGrant? grant;
                try
                {
                    grant = JsonSerializer.Deserialize<AuthorizationGrant>(Base64Url.DecodeFromChars(form["code"].ToString()));
                }
                catch (Exception ex) when (ex is FormatException or JsonException)
                {
                    return Error(HttpStatusCode.BadRequest, "invalid_grant", "Unknown authorization code.");
                }

                nonce = grant?.Nonce;
                audience ??= grant?.Audience;
                break;
            case "refresh_token":
                var refresh = ReadRefreshToken(form.TryGetValue("refresh_token", out var rt) ? rt.ToString() : "");
                if (refresh is null)
                    return Error(HttpStatusCode.BadRequest, "invalid_grant", "Unknown refresh token.");
                requiredSub = refresh.Sub;
                audience ??= refresh.Audience;
                break;
            default:
                return Error(HttpStatusCode.BadRequest, "unsupported_grant_type", $"Grant type '{grantType}' is not supported.");
        }

        JsonObject user;
        try
        {
            user = userFile.Read();
        }
        catch (Exception ex) when (ex is IOException or JsonException or InvalidDataException or UnauthorizedAccessException)
        {
            return Error(HttpStatusCode.BadRequest, "access_denied", ex.Message);
        }

        var sub = user["sub"]!.GetValue<string>();
        if (requiredSub is not null && !string.Equals(requiredSub, sub, StringComparison.Ordinal))
            return Error(HttpStatusCode.BadRequest, "invalid_grant", "The refresh token belongs to another user.");

        var lifetime = userFile.LifetimeOf(user);
        var now = DateTimeOffset.UtcNow;
        var accessToken = UnsignedJwt.Create(user, issuer, audience ?? clientId, now, lifetime, nonce: null, scope);
        var idToken = UnsignedJwt.Create(user, issuer, clientId, now, lifetime, nonce, scope: null);
        var body = new JsonObject
        {
            ["access_token"] = accessToken,
            ["id_token"] = idToken,
            ["refresh_token"] = CreateRefreshToken(new RefreshGrant(sub, audience)),
            ["token_type"] = "Bearer",
            ["expires_in"] = (int)lifetime.TotalSeconds,
            ["scope"] = scope,
        };
        return new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"),
        };
    }

    private static string CreateRefreshToken(RefreshGrant grant) =>
        RefreshTokenPrefix + Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(grant));

    private static RefreshGrant? ReadRefreshToken(string token)
    {
        if (!token.StartsWith(RefreshTokenPrefix, StringComparison.Ordinal))
            return null;
        try
        {
            var grant = JsonSerializer.Deserialize<RefreshGrant>(Base64Url.DecodeFromChars(token.AsSpan(RefreshTokenPrefix.Length)));
            return string.IsNullOrEmpty(grant?.Sub) ? null : grant;
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return null;
        }
    }

    private static HttpResponseMessage Error(HttpStatusCode status, string error, string description) =>
        new(status)
        {
            Content = new StringContent(
                new JsonObject { ["error"] = error, ["error_description"] = description }.ToJsonString(),
                Encoding.UTF8,
                "application/json"),
        };

    private sealed record RefreshGrant(string Sub, string? Audience);
}
