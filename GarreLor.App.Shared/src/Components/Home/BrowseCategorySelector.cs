using GarreLor.Domain.Personalization;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.Home;

/// <summary>
/// Pure selection logic behind discover-grid category ordering.
/// No reactive state or framework dependency.
/// </summary>
public static class BrowseCategorySelector
{
    /// <summary>
    /// Upper bound on returned entries; also the top-up target once affinity picks are counted,
    /// e.g. 8 affinity picks leave 4 top-up slots.
    /// </summary>
    public const int GridSize = 12;
    public const int AffinitySlots = 8;

    /// <summary>
    /// Cadence of two affinity slots then one top-up slot; CadenceLength is 3.
    /// </summary>
    private const int CadenceAffinityCount = 2;
    private const int CadenceTopUpCount = 1;
    private const int CadenceLength = CadenceAffinityCount + CadenceTopUpCount;

    /// <summary>
    /// Without affinity ids the grid is the first <see cref="GridSize"/>
    /// categories by display order. Otherwise up to <see cref="AffinitySlots"/>
    /// known affinity categories are kept in the given order, and the remaining
    /// slots are topped up from the other categories — by display order when
    /// <paramref name="seed"/> is empty, else by a stable seeded rank, so the
    /// top-up stays the same across re-renders. Returns at most
    /// <see cref="GridSize"/> entries.
    /// </summary>
    public static List<CategoryDto> Select(
        IReadOnlyList<CategoryDto> topLevelCategories,
        IReadOnlyList<int> topCategoryIds,
        string seed)
    {
        // An empty affinity list skips the seeded path even when a seed is given.
        if (topCategoryIds.Count == 0)
        {
            return topLevelCategories
                .OrderBy(c => c.DisplayOrder)
                .Take(GridSize)
                .ToList();
        }

        // TryAdd keeps the first category for a duplicate id instead of throwing.
        var byId = new Dictionary<int, CategoryDto>();
        foreach (var c in topLevelCategories)
            byId.TryAdd(c.Id, c);

        // Unknown affinity ids are dropped before the cap, so they never consume one of the eight
        // slots; duplicate ids in the list are not removed here.
        var affinityPicks = topCategoryIds
            .Where(byId.ContainsKey)
            .Select(id => byId[id])
            .Take(AffinitySlots)
            .ToList();

        var pickedIds = affinityPicks.Select(c => c.Id).ToHashSet();
        var remaining = topLevelCategories.Where(c => !pickedIds.Contains(c.Id));
        // A non-empty seed ranks per (seed, id), so the same seed gives the same top-up across
        // re-renders; an empty or null seed falls back to display order.
        var topUpPicks = (string.IsNullOrEmpty(seed)
                ? remaining.OrderBy(c => c.DisplayOrder)
                : remaining.OrderBy(c => DeterministicSeed.Rank(seed, c.Id)))
            .Take(GridSize - affinityPicks.Count)
            .ToList();

        return Interleave(affinityPicks, topUpPicks);
    }

    /// <summary>
    /// 2-then-1 cadence: consumes up to CadenceAffinityCount from
    /// <paramref name="affinityPicks"/> then CadenceTopUpCount from <paramref
    /// name="topUpPicks"/>, repeating until both lists are exhausted. Whichever
    /// list has entries left once the other runs out fills the remaining
    /// positions in order, so the caller's slot count (always
    /// affinityPicks.Count + topUpPicks.Count &lt;= GridSize) is preserved
    /// exactly.
    /// </summary>
    private static List<CategoryDto> Interleave(
        IReadOnlyList<CategoryDto> affinityPicks,
        IReadOnlyList<CategoryDto> topUpPicks)
    {
        var result = new List<CategoryDto>(affinityPicks.Count + topUpPicks.Count);
        int a = 0, t = 0, step = 0;

        while (a < affinityPicks.Count || t < topUpPicks.Count)
        {
            // Steps 0,1 are affinity and step 2 is top-up, e.g. 8 affinity and 4 top-up give A A T
            // A A T A A T A A T.
            bool isTopUpSlot = step % CadenceLength >= CadenceAffinityCount;
            if (isTopUpSlot)
            {
                // When one list runs dry the other fills the slot, so no position is skipped.
                result.Add(t < topUpPicks.Count ? topUpPicks[t++] : affinityPicks[a++]);
            }
            else
            {
                result.Add(a < affinityPicks.Count ? affinityPicks[a++] : topUpPicks[t++]);
            }
            step++;
        }

        return result;
    }
}
