using System.Collections.Generic;

namespace GarreLor.Domain.Categories;

/// <summary>
/// Category fallback-cover constants (slug/blob-name contract) and the
/// deterministic per-story cover pick.
/// </summary>
public static class CategoryDefaultCover
{
    /// <summary>Last-resort slug when no category in the chain defines its own covers.</summary>
    public const string GenericSlug = "generic";

    /// <summary>Number of generic designs. Selection picks between 1..N.</summary>
    public const int GenericCount = 8;

    /// <summary>
    /// Shared prefix; IsServableSlug keeps slugs from escaping it.
    /// </summary>
    public const string BlobNamePrefix = "catcover-";

    /// <summary>
    /// Example: BlobName("generic", 3) gives "catcover-generic-3.png". Indexes are 1-based.
    /// </summary>
    public static string BlobName(string slug, int index) => $"{BlobNamePrefix}{slug}-{index}.png";

    /// <summary>
    /// Path-traversal guard: a cover slug joined into a storage
    /// blob name must contain no separators — a crafted slug would otherwise
    /// escape the <c>catcover-</c> prefix.
    /// </summary>
    public static bool IsServableSlug(string? slug)
        => !string.IsNullOrWhiteSpace(slug)
           && !slug.Contains('/')
           && !slug.Contains('\\');

    /// <summary>
    /// Deterministic per-story pick index within a family's count, derived from
    /// the story's slug, so every view of the same story shows the same cover.
    /// </summary>
    public static int PickIndex(string? storySlug, int count)
        => count <= 1
            ? 1
            : (int)(StableHash(storySlug ?? string.Empty) % (uint)count) + 1;

    /// <summary>
    /// The result is always in 1..count, or 1 when count is at most 1. Check the slug with
    /// IsServableSlug before building the name.
    /// </summary>
    public static string ResolveBlobName(string coverSlug, int count, string? storySlug)
        => BlobName(coverSlug, PickIndex(storySlug, count));

    /// <summary>
    /// FNV-1a over UTF-16 code units — deterministic across
    /// processes and framework versions (unlike <c>string.GetHashCode</c>).
    /// </summary>
    public static uint StableHash(string s)
    {
        // Unchecked so the multiply wraps modulo 2^32 as FNV requires, even in a checked build.
        unchecked
        {
            // FNV-1a 32-bit offset basis, then XOR-then-multiply by the FNV prime per char. An
            // empty string returns the basis unchanged.
            uint h = 2166136261u;
            foreach (var ch in s)
            {
                // Hashing works on UTF-16 code units, not bytes, so results differ from byte-based
                // FNV implementations.
                h ^= ch;
                h *= 16777619u;
            }

            return h;
        }
    }

    /// <summary>
    /// Walks the parent-fallback chain and returns the first category's
    /// (CoverSlug, DefaultCoverCount) with a positive count, or the generic set.
    /// The walk is capped to defend against loops in a corrupt parentage row.
    /// </summary>
    public static (string Slug, int Count) Resolve(
        int categoryId,
        IReadOnlyDictionary<int, (string CoverSlug, int? ParentCategoryId, int DefaultCoverCount)> byId)
    {
        // Start at the requested category and walk up through its parents.
        int? current = categoryId;
        var sanity = 0;
        while (current is int cur)
        {
            // A missing id ends the walk and the generic set is returned.
            if (!byId.TryGetValue(cur, out var row)) break;
            // Stops after 32 visited rows, so a parent cycle ends on the generic set instead of
            // looping forever.
            if (sanity++ >= 32) break; // Defensive cap on chain depth.

            // Zero or a negative count means "inherit from the parent".
            if (row.DefaultCoverCount > 0)
            {
                return (row.CoverSlug, row.DefaultCoverCount);
            }

            current = row.ParentCategoryId;
        }

        // Reached when the chain has no parent left, hits a missing id or hits the depth cap.
        return (GenericSlug, GenericCount);
    }
}
