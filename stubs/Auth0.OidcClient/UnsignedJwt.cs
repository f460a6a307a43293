// Part of the Auth0.OidcClient stand-in: an unsigned JWT (alg "none", empty signature) carrying the user's claims.
using System.Buffers.Text;
using System.Text.Json.Nodes;

namespace Auth0.OidcClient;

internal static class UnsignedJwt
{
    public static string Create(
        JsonObject user,
        string issuer,
        string audience,
        DateTimeOffset issuedAt,
        TimeSpan lifetime,
        string? nonce,
        string? scope)
    {
        var payload = new JsonObject();
        foreach (var (name, value) in user)
        {
            if (SignInUserFile.IsClaim(name))
                payload[name] = value?.DeepClone();
        }

        payload["iss"] = issuer;
        payload["aud"] = audience;
        payload["iat"] = issuedAt.ToUnixTimeSeconds();
        payload["exp"] = issuedAt.Add(lifetime).ToUnixTimeSeconds();
        if (nonce is not null)
            payload["nonce"] = nonce;
        if (scope is not null)
            payload["scope"] = scope;

        var header = new JsonObject { ["alg"] = "none", ["typ"] = "JWT" };
        return Encode(header) + "." + Encode(payload) + ".";
    }

    private static string Encode(JsonObject part) =>
        Base64Url.EncodeToString(System.Text.Encoding.UTF8.GetBytes(part.ToJsonString()));
}
