namespace GarreLor.App.Shared.Services;

/// <summary>
/// Marks an admin-panel write so the API can tell a deliberate change made in the panel from
/// other writes: a request with a body carries the marker as a content header, a request
/// without one (DELETE) carries it in the query string.
/// </summary>
public static class PanelChangeGuard
{
    public const string HeaderName = "X-GarreLor-Panel-Change";

    public const string MarkerQuery = "panelChange=1";

    public static HttpContent WithMarker(HttpContent content)
    {
        content.Headers.Remove(HeaderName);
        content.Headers.Add(HeaderName, "1");
        return content;
    }

    /// <summary>"api/x" gives "api/x?{query}", "api/x?a=1" gives "api/x?a=1&amp;{query}".</summary>
    public static string AppendToPath(string path, string query) =>
        path + (path.Contains('?') ? "&" : "?") + query;
}

/// <summary>Category slugs may hold several path segments ("fantasy/urban"); each is escaped on its own.</summary>
public static class CategorySlugPath
{
    public static string EscapeSegments(string categorySlug) =>
        string.Join('/', categorySlug.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString));

    /// <summary>The last segment of a category slug: "fantasy/urban" gives "urban".</summary>
    public static string Leaf(string categorySlug)
    {
        var trimmed = categorySlug.TrimEnd('/');
        return trimmed[(trimmed.LastIndexOf('/') + 1)..];
    }
}
