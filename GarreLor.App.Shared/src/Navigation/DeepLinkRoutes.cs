namespace GarreLor.App.Shared.Navigation;

/// <summary>
/// Static page-route source-of-truth.
///
/// Pages that link to another page reference THIS class rather than re-typing a path
/// that could drift (a mistyped literal ships silently).
///
/// **Scope: page routes ONLY.** This is for links from one app page to another.
/// It is NOT — and must never become — a catalog for external story/author share-link
/// construction: those URLs are owner-chosen and external (the /welcome hero's
/// "Or paste an Zenmelix share link" input), and are deliberately left unregistered.
/// </summary>
public static class DeepLinkRoutes
{
    /// <summary>Story detail page — <c>/stories/{slug}</c>.</summary>
    public static string Story(string slug) => string.IsNullOrWhiteSpace(slug)
        ? null!
        : "/stories/" + Uri.EscapeDataString(slug);

    /// <summary>Author detail page — <c>/authors/{slug}</c>.</summary>
    public static string Author(string slug) => string.IsNullOrWhiteSpace(slug)
        ? null!
        : "/authors/" + Uri.EscapeDataString(slug);

    /// <summary>
    /// Converts a web entry URL to an internal Blazor route only when this app actually
    /// claims that route. Web URLs may be the stable public domain, a temporary
    /// public host, or a PWA's local origin; this method keeps navigation on the current
    /// app instead of reloading the document or handing the helper to a browser.
    /// </summary>
    public static string? FromWebUrl(Uri? url)
    {
        if (url is null)
        {
            return null;
        }

        // The fragment is not part of PathAndQuery, so it is added back only after the path is
        // claimed, for example "/stories/a?x=1#c".
        return FromPath(url.PathAndQuery) is { } claimedRoute
            ? claimedRoute + url.Fragment
            : null;
    }

    /// <summary>
    /// Converts a normalized absolute path and query to an internal route only when this
    /// app claims the path. This is intentionally a small client preflight; each page's
    /// own route resolvers and page-access/content-gate services remain authoritative.
    /// </summary>
    public static string? FromPath(string? pathAndQuery)
    {
        if (string.IsNullOrEmpty(pathAndQuery))
        {
            return null;
        }

        var queryIndex = pathAndQuery.IndexOf('?');
        // Only the part before '?' is matched, so a query containing a claimed prefix cannot make
        // an unclaimed path match.
        var path = queryIndex >= 0 ? pathAndQuery[..queryIndex] : pathAndQuery;
        // The root path is claimed on its own; it cannot sit in the prefix list, because "/" would
        // prefix every path.
        if (path == "/")
        {
            return pathAndQuery;
        }

        foreach (var prefix in ClaimedPathPrefixes)
        {
            // Matching ignores case, so "/Stories/x" is claimed, and the original casing is
            // returned unchanged.
            if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return pathAndQuery;
            }
        }

        return null;
    }

    /// <summary>
    /// Accepts an app-internal path delivered by a push payload. Absolute URLs and
    /// protocol-relative URLs are rejected; the destination page performs its own
    /// route and content-gate validation.
    /// </summary>
    public static string? FromPushDeepLink(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var trimmed = raw.Trim();
        // Relative paths are required: "//host" would be read as a host, and "://" marks an
        // embedded scheme; both are rejected.
        if (!trimmed.StartsWith('/') ||
            trimmed.StartsWith("//", StringComparison.Ordinal) ||
            trimmed.Contains("://", StringComparison.Ordinal))
        {
            return null;
        }
        return trimmed;
    }

    /// <summary>
    /// "/stories/" keeps its trailing slash, so a bare "/stories" is not claimed, while the others
    /// match any continuation, for example "/authorsX".
    /// </summary>
    public static readonly IReadOnlyList<string> ClaimedPathPrefixes =
    [
        "/stories/",
        "/authors",
        "/category",
        "/speakers",
        "/contests"
    ];
}
