namespace GarreLor.App.Shared.Auth;

/// <summary>
/// Structural sanity check for a JWT access token.
///
/// We deliberately do NOT validate signature, audience, issuer or expiry — the
/// API does that on every request. This check only stops a malformed string
/// from being treated as a token.
/// </summary>
/// <remarks>
/// Public so every token store can call the single shared definition instead of
/// duplicating the rule. Access tokens are JWTs (JWS compact serialization):
/// header.claims.signature, all base64url-encoded.
/// </remarks>
public static class JwtShape
{
    /// <summary>
    /// Returns <c>true</c> when <paramref name="token"/> looks like a JWT
    /// access token, <c>false</c> otherwise: exactly two dots (three segments)
    /// and a header beginning with <c>eyJ</c>, which is base64url("{\"") and
    /// therefore the prefix of any JSON-object header.
    ///
    /// Any other shape — empty, two segments, four segments, or a header
    /// that does not begin with <c>eyJ</c> — is rejected.
    /// </summary>
    public static bool IsLikelyJwt(string? token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return false;
        }

        // Quick dot-count first: avoids allocating split arrays. A real JWT has
        // exactly two dots — three base64url segments.
        var dotCount = 0;
        // The scan stops as soon as a third dot is seen, so a long string with many dots is
        // rejected without scanning the rest.
        for (var i = 0; i < token.Length; i++)
        {
            if (token[i] == '.')
            {
                dotCount++;
            }

            if (dotCount > 2)
            {
                return false;
            }
        }

        // Fewer than two dots, for example "a.b", reaches this check and is rejected.
        if (dotCount != 2)
        {
            return false;
        }

        // The header is a JSON object, so its base64url form starts with "eyJ".
        return token.StartsWith("eyJ", StringComparison.Ordinal);
    }
}
