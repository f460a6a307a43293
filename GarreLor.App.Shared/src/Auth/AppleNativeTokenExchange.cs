using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarreLor.App.Shared.Auth;

/// <summary>
/// Builds and parses the Auth0 <b>native-social token-exchange</b> call that turns a <b>native</b>
/// Sign in with Apple authorization code into Auth0 session tokens, in place of the browser
/// redirect flow.
/// </summary>
/// <remarks>
/// The code is passed whole as <c>subject_token</c> with <c>subject_token_type</c> =
/// <see cref="SubjectTokenType"/>. Apple supplies name and email only on the first sign-in, so
/// they ride inside the optional <c>user_profile</c> value.
/// </remarks>
public static class AppleNativeTokenExchange
{
    /// <summary>The RFC 8693 token-exchange grant type.</summary>
    public const string GrantType = "urn:ietf:params:oauth:grant-type:token-exchange";

    /// <summary>
    /// <c>subject_token_type</c> for a <b>native</b> Apple authorization code, sent alongside the
    /// code in the <c>subject_token</c> field.
    /// </summary>
    public const string SubjectTokenType = "http://auth0.com/oauth/token-type/apple-authz-code";

    /// <summary>
    /// Builds the JSON request body for the token-exchange.
    /// </summary>
    /// <param name="authorizationCode">The raw authorization code returned by the Apple sign-in
    /// sheet. It expires quickly — exchange it immediately.</param>
    /// <param name="clientId">The native Auth0 client id of this app.</param>
    /// <param name="audience">The Auth0 API identifier the Worker validates.</param>
    /// <param name="scope">Requested scopes for the minted tokens.</param>
    /// <param name="fullName">Full name captured from the Apple sheet, or <c>null</c>.</param>
    /// <param name="email">Email captured from the Apple sheet, or <c>null</c>.</param>
    public static string BuildRequestJson(
        string authorizationCode,
        string clientId,
        string audience,
        string scope,
        string? fullName,
        string? email)
    {
        // Null-or-empty throws clearly; the exchange has no sensible fallback.
        ArgumentException.ThrowIfNullOrEmpty(authorizationCode);
        // Each required value is checked before anything is built, so a failing call never yields
        // a partial body.
        ArgumentException.ThrowIfNullOrEmpty(clientId);
        ArgumentException.ThrowIfNullOrEmpty(audience);
        ArgumentException.ThrowIfNullOrEmpty(scope);

        // Ordinal keys keep the wire names exact; the body is serialized as a flat JSON object of
        // strings.
        var parameters = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["grant_type"] = GrantType,
            ["subject_token"] = authorizationCode,
            ["subject_token_type"] = SubjectTokenType,
            ["client_id"] = clientId,
            ["audience"] = audience,
            ["scope"] = scope,
        };

        // The profile is itself a JSON string nested as one string value, so it arrives
        // double-encoded, e.g. "{\"name\":\"A\"}".
        var userProfile = BuildUserProfileJson(fullName, email);
        if (userProfile is not null)
        {
            parameters["user_profile"] = userProfile;
        }

        return JsonSerializer.Serialize(parameters);
    }

    /// <summary>
    /// Builds the <c>user_profile</c> enrichment — <c>{"name": ..., "email": ...}</c>.
    /// <c>null</c> when both are unset (the parameter is then omitted entirely), so a returning
    /// Apple user never sends a blank value.
    /// </summary>
    private static string? BuildUserProfileJson(string? fullName, string? email)
    {
        // Whitespace-only counts as unset, so "   " for both name and email omits user_profile
        // entirely.
        var hasFullName = !string.IsNullOrWhiteSpace(fullName);
        var hasEmail = !string.IsNullOrWhiteSpace(email);
        if (!hasFullName && !hasEmail)
        {
            return null;
        }

        var profile = new Dictionary<string, string>(StringComparer.Ordinal);
        if (hasFullName)
        {
            profile["name"] = fullName!;
        }

        if (hasEmail)
        {
            profile["email"] = email!;
        }

        return JsonSerializer.Serialize(profile);
    }

    /// <summary>
    /// Parses the tokens out of an Auth0 token-exchange response body. <c>null</c> when the body
    /// is blank or not valid JSON.
    /// </summary>
    public static AppleTokenExchangeResult? TryParseTokenResponse(string json)
    {
        // Blank input returns null before the serializer is reached.
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            // A body that is valid JSON but holds no token fields still parses, to a result whose
            // properties are all null.
            return JsonSerializer.Deserialize<AppleTokenExchangeResult>(json);
        }
        catch (JsonException)
        {
            // Malformed JSON maps to null, the same as a blank body, so callers handle one failure
            // shape.
            return null;
        }
    }
}

/// <summary>
/// Tokens returned by a successful token-exchange — the native counterpart of the browser flow's
/// token set.
/// </summary>
public sealed class AppleTokenExchangeResult
{
    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("id_token")]
    public string? IdToken { get; set; }

    [JsonPropertyName("refresh_token")]
    public string? RefreshToken { get; set; }

    /// <summary>Access-token lifetime in seconds, when Auth0 reports one; otherwise <c>null</c>.</summary>
    [JsonPropertyName("expires_in")]
    public int? ExpiresIn { get; set; }
}
