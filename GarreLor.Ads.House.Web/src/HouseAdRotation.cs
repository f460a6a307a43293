namespace GarreLor.Ads.House.Web;

/// <summary>
/// Stateful, in-process rotation policy for the house creatives. Singleton.
///
/// <para>State is per replica: each replica rotates independently.</para>
/// </summary>
public sealed class HouseAdRotation
{
    private readonly Dictionary<string, int> _counters = new(StringComparer.Ordinal);
    private readonly Lock _gate = new();
    /// <summary>
    /// Null is a valid member here, so a reader with no language is warned about once as well.
    /// </summary>
    private readonly HashSet<string?> _blackoutsWarned = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The next creative for a placement slot — round-robin WITH repeats in
    /// step with <paramref name="candidates"/> weights, continuing one
    /// per-placement counter across calls. Ordering is deterministic (sort order,
    /// then id) so rotation is reproducible and tests are exact. Null when
    /// <paramref name="candidates"/> is empty.</summary>
    public HouseCreative? Next(string placement, IReadOnlyList<HouseCreative> candidates)
    {
        if (candidates.Count == 0)
            return null;

        var ordered = new List<HouseCreative>();
        foreach (var c in candidates.OrderBy(c => c.SortOrder).ThenBy(c => c.Id))
        {
            // A zero or negative weight still counts once, so a creative present in the pool is
            // never skipped entirely.
            var weight = c.Weight < 1 ? 1 : c.Weight;
            for (var w = 0; w < weight; w++)
                ordered.Add(c);
        }
        // Unreachable in practice, since every candidate adds at least one entry; kept as a guard
        // before the modulo.
        if (ordered.Count == 0)
            return null;

        int index;
        lock (_gate)
        {
            _counters.TryGetValue(placement, out var counter);
            // The modulo keeps the index in range when the pool shrinks between calls, for example
            // a counter of 5 against a pool of 3 gives index 2.
            index = counter % ordered.Count;
            // Storing the counter already reduced keeps it from growing without bound and
            // overflowing.
            _counters[placement] = (counter + 1) % ordered.Count;
        }

        return ordered[index];
    }

    /// <summary>True exactly once per language per process — the first time a
    /// house placement no-fills because no creative suits that language.</summary>
    public bool TryClaimBlackoutWarning(string? language)
    {
        lock (_gate)
            return _blackoutsWarned.Add(language);
    }

    /// <summary>
    /// The house's language rule: creatives written in the reader's own language
    /// when at least one exists, otherwise ALL language-neutral creatives — a
    /// language-SPECIFIC creative never backfills a reader whose language has
    /// none. Returns <paramref name="all"/> itself when it is empty.
    /// </summary>
    public static IReadOnlyList<HouseCreative> ForLanguage(IReadOnlyList<HouseCreative> all, string? language)
    {
        if (all.Count == 0)
            return all;

        if (!string.IsNullOrWhiteSpace(language))
        {
            var match = all.Where(c =>
                string.Equals(c.Language, language, StringComparison.OrdinalIgnoreCase)).ToList();
            // Any match returns only the reader's own creatives; neutral ones are not mixed in.
            if (match.Count > 0)
                return match;
        }

        // Language-neutral creatives serve every reader whose language has no
        // creative of its own.
        return all.Where(c => string.IsNullOrWhiteSpace(c.Language)).ToList();
    }
}
