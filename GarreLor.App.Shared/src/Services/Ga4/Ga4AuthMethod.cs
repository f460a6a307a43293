namespace GarreLor.App.Shared.Services.Ga4;

/// <summary>
/// Derives the platform-neutral authentication method for <c>sign_up</c>
/// and <c>login</c> from the Auth0 identity token:
/// <c>"email"</c> when the sub prefix is <c>auth0</c>, otherwise
/// the prefix lower-cased (e.g. <c>"google-oauth2"</c>).
/// </summary>
public static class Ga4AuthMethod
{
    /// <summary>Fallback when it cannot be derived (missing or malformed sub).</summary>
    public const string Unknown = "unknown";

    /// <summary>Canonical email/password method name.</summary>
    public const string Email = "email";

    /// <summary>
    /// Derives the method label from an Auth0 sub such as
    /// <c>"google-oauth2|123"</c> → <c>"google-oauth2"</c>,
    /// <c>"auth0|abc"</c> → <c>"email"</c>.
    /// </summary>
    public static string FromSub(string? sub)
    {
        if (string.IsNullOrWhiteSpace(sub))
        {
            return Unknown;
        }

        var split = sub.IndexOf('|');
        // No separator, or one at index 0 such as "|123", leaves no provider prefix to report.
        if (split <= 0)
        {
            return Unknown;
        }

        // Only the part before the first separator counts, so "Google-OAuth2|x|y" gives
        // "google-oauth2".
        var prefix = sub[..split].Trim();
        if (prefix.Length == 0)
        {
            return Unknown;
        }

        return string.Equals(prefix, "auth0", StringComparison.OrdinalIgnoreCase)
            ? Email
            : prefix.ToLowerInvariant();
    }
}
