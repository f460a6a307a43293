namespace GarreLor.Domain.Categories;

/// <summary>A category node as far as hero-image inheritance cares: who its parent is, and what it
/// has set for its own hero (raw — a bare blob name, NOT a /media URL).</summary>
public readonly record struct CategoryHeroNode(int? ParentId, string? HeroImageUrl);

/// <summary>
/// Resolves a category's display hero image: the category's own hero, falling back up the chain
/// of parents until one has one. Pure by design — no EF type, no context, no I/O.
/// </summary>
public static class CategoryHeroImage
{
    /// <summary>
    /// Upper bound on the hops walked up the parent chain, so a cycle in the graph cannot loop
    /// forever.
    /// </summary>
    private const int MaxHops = 32;

    /// <summary>
    /// The raw blob name of the hero image for <paramref name="categoryId"/> — its own, else its
    /// nearest ancestor's that has one — or null when neither does. Nodes the caller has no row for
    /// are simply absent (treated as a dead end).
    /// </summary>
    public static string? ResolveRaw(int categoryId,
        System.Collections.Generic.IReadOnlyDictionary<int, CategoryHeroNode> nodes)
    {
        // The walk starts at the category itself, so its own hero wins over any ancestor's; hop 0
        // is the category, hop 1 its parent.
        var current = categoryId;
        for (var hops = 0; hops < MaxHops; hops++)
        {
            // A missing row ends the walk with null rather than skipping to a further ancestor.
            if (!nodes.TryGetValue(current, out var node)) return null;
            // Whitespace-only heroes count as unset, so the walk continues upward past them.
            if (!string.IsNullOrWhiteSpace(node.HeroImageUrl)) return node.HeroImageUrl;
            if (node.ParentId == null) return null;
            current = node.ParentId.Value;
        }
        // Reached only after MaxHops nodes without a hero or a root, as in a cycle or a very deep
        // chain.
        return null;
    }
}
