namespace GarreLor.Shared.Navigation;

/// <summary>
/// The category URL/path convention: a category lives at its own
/// <c>/category/{leaf}</c> route, the URL leaf being the compacted slug's last
/// segment. A chain of categories maps to <c>/category/A/B/leaf</c>, one
/// percent-encoded leaf per level, up to <see cref="MaxDepth"/> levels.
/// </summary>
public static class CategoryUrlPath
{
    /// <summary>Browse-tree root that lists the top-level categories.</summary>
    public const string BrowseRoot = "/category";

    /// <summary>Maximum category depth per the taxonomy rule.</summary>
    public const int MaxDepth = 4;

    /// <summary>
    /// The URL-facing leaf of a compacted (possibly multi-segment) category slug.
    /// </summary>
    public static string Leaf(string slug)
    {
        // For "fiction/fantasy/epic" this returns "epic"; a slug without "/" comes back whole, and
        // a trailing "/" yields an empty leaf.
        var separator = slug.LastIndexOf('/');
        return separator < 0 ? slug : slug[(separator + 1)..];
    }

    /// <summary>
    /// Percent-encodes each segment of a multi-segment slug while keeping the
    /// separator literal.
    /// </summary>
    public static string EscapeSegments(string slug)
        => string.Join('/', slug.Split('/').Select(Uri.EscapeDataString));

    /// <summary>
    /// Builds the leaf route for a category chain: each chain entry contributes
    /// its leaf, percent-encoded, as one path segment under
    /// <see cref="BrowseRoot"/>. Returns null for a missing or empty chain, a
    /// chain deeper than <see cref="MaxDepth"/>, or a blank entry.
    /// </summary>
    public static string BuildRelativeUrl(IReadOnlyList<string> chain)
    {
        // Too many levels means null, never a truncated route.
        if (chain is null || chain.Count == 0 || chain.Count > MaxDepth)
        {
            return null;
        }

        var segments = new List<string>(chain.Count);
        foreach (var leafSlug in chain)
        {
            // One blank entry voids the whole chain, so no route ever holds an empty segment such
            // as "/category/a//c".
            if (string.IsNullOrWhiteSpace(leafSlug))
            {
                return null;
            }

            // Only the leaf is kept, so a "/" inside an entry never reaches the escaper. The chain
            // ["fiction", "fantasy/epic"] gives "/category/fiction/epic".
            segments.Add(Uri.EscapeDataString(Leaf(leafSlug)));
        }

        return $"{BrowseRoot}/{string.Join('/', segments)}";
    }
}
