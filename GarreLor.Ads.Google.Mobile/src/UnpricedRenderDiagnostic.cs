using System.Collections.Concurrent;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// Counts, per cohort, how many ad placements have rendered without returning a price, and
/// decides whether the current count is one worth logging. Thread-safe and independent of
/// every provider and platform binding.
/// </summary>
public sealed class UnpricedRenderDiagnostic
{
    /// <summary>
    /// Ordinal comparison: cohort keys differing only in case are counted separately.
    /// </summary>
    private readonly ConcurrentDictionary<string, StrongBox> _counts =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Records one more unpriced render for <paramref name="cohortKey"/> and returns the new
    /// count. See <see cref="IsAnnounceable"/> for the only counts that come back with
    /// <see cref="UnpricedRenderTally.ShouldLog"/> set.
    /// </summary>
    public UnpricedRenderTally Record(string cohortKey)
    {
        // Blank keys are rejected so unrelated callers cannot pile into one unnamed cohort.
        ArgumentException.ThrowIfNullOrWhiteSpace(cohortKey);

        // GetOrAdd may build a throwaway box under a race, but only one box is stored, so every
        // increment lands on the same counter.
        long count = Interlocked.Increment(
            ref _counts.GetOrAdd(cohortKey, static _ => new StrongBox()).Count);
        return new UnpricedRenderTally(count, IsAnnounceable(count));
    }

    /// <summary>
    /// True for <c>1</c>, <c>10</c>, <c>100</c>, … — exactly the powers of ten.
    /// </summary>
    public static bool IsAnnounceable(long count)
    {
        // Nothing at 0 or below.
        if (count < 1)
        {
            return false;
        }

        // A power of ten is left as 1 once its trailing zeros are stripped: 1, 10 and
        // 1000000 qualify; 2, 110 and 21 do not.
        while (count % 10 == 0)
        {
            // Example: 1000 becomes 100, 10, then 1, which qualifies; 110 stops at 11.
            count /= 10;
        }

        return count == 1;
    }

    /// <summary>Mutable so <see cref="ConcurrentDictionary{TKey,TValue}"/> can hand out one
    /// atomically-incrementable slot per cohort.</summary>
    private sealed class StrongBox
    {
        // Held in the field itself so the same reference is always and only ever bumped
        // through Interlocked.Increment, never replaced.
        public long Count;
    }
}
