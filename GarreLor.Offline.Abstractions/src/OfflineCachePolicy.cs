namespace GarreLor.Offline.Abstractions;

/// <summary>
/// Rules for the offline story cache.
/// </summary>
public static class OfflineCachePolicy
{
    public const int FreeTierMaxAutoEntries = 1;
    public const int PremiumMaxAutoEntries = 20;

    /// <summary>
    /// Only Auto counts as unpinned; Bundled and Explicit both count as pinned.
    /// </summary>
    public static bool IsPinned(OfflineCacheSource source) =>
        source != OfflineCacheSource.Auto;

    /// <summary>
    /// Whether an upsert should keep the row's existing LastReadAtUtc when the incoming LastReadAtUtc is null.
    /// Bundled seed responses must not stamp the same MinValue sentinel onto every shipped story.
    /// </summary>
    public static bool PreservesExistingLastRead(OfflineCacheSource source) =>
        source == OfflineCacheSource.Bundled;

    /// <summary>When merging an existing row with an incoming upsert source, never downgrade to a weaker source (Auto &lt; Bundled &lt; Explicit).</summary>
    public static OfflineCacheSource Retain(OfflineCacheSource? existing, OfflineCacheSource incoming)
    {
        // An existing source wins only when strictly stronger, so equal strength takes the
        // incoming value; a null existing row always takes the incoming source.
        if (existing is { } current && Strength(incoming) < Strength(current))
        {
            return current;
        }

        return incoming;
    }

    /// <summary>
    /// Auto falls to the default arm, so it ranks 0, below Bundled and Explicit.
    /// </summary>
    private static int Strength(OfflineCacheSource source) => source switch
    {
        OfflineCacheSource.Bundled => 1,
        OfflineCacheSource.Explicit => 2,
        _ => 0,
    };

    /// <summary>
    /// LRU evict order for the auto cache (by LastReadAtUtc, never pinned).
    /// Keeps the most recently read entries and returns the story ids to delete, most recent first.
    /// </summary>
    public static IReadOnlyList<int> SelectForEviction(
        IReadOnlyList<CachedStoryRecord> all,
        int maxAutoEntries)
    {
        // A negative limit is clamped to zero, which marks every auto entry for eviction.
        var limit = Math.Max(0, maxAutoEntries);
        // Pinned rows and any non-Auto source are filtered out before ordering, so bundled and
        // explicit stories are never returned. With limit 20 and 23 auto rows, the 3 least
        // recently read ids come back.
        return all
            .Where(r => !r.IsPinned && r.Source == OfflineCacheSource.Auto)
            .OrderByDescending(r => r.LastReadAtUtc)
            .ToList()
            .Skip(limit)
            .Select(r => r.StoryId)
            .ToList();
    }
}
