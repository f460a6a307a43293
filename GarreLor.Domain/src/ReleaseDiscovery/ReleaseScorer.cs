/*
 * Scores a discovered release by weighting its popularity and vote count, then adding bonuses for
 * a collection, a major studio and a season finale. The total is floored at zero.
 */
using GarreLor.Domain.ReleaseDiscovery;

namespace GarreLor.Domain.ReleaseDiscovery;

public static class ReleaseScorer
{
    public static double Score(DiscoveredRelease release, ReleaseScoringOptions options)
    {
        var score = 0.0;

        // A missing, zero or negative popularity or vote count adds nothing, rather than lowering
        // the score.
        if (release.Popularity is { } p && p > 0) score += p * options.PopularityWeight;
        if (release.VoteCount is { } v && v > 0) score += v * options.VoteCountWeight;
        if (release.HasCollection) score += options.CollectionBonus;
        if (IsMajorStudio(release.StudioName, options)) score += options.MajorStudioBonus;
        if (release.IsSeasonFinale) score += options.SeasonFinaleBonus;

        return Math.Max(0, score);
    }

    /// <summary>
    /// Uses a case-insensitive substring match, so any studio name that contains a listed name
    /// counts. Blank or null names never count.
    /// </summary>
    private static bool IsMajorStudio(string studioName, ReleaseScoringOptions options)
    {
        if (string.IsNullOrWhiteSpace(studioName)) return false;
        return options.MajorStudios.Any(s =>
            studioName.Contains(s, StringComparison.OrdinalIgnoreCase));
    }
}
