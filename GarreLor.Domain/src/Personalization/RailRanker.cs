/*
 * Orders discovery rails greedily by score. A rail that shares the previous pick's parent category
 * is penalized, then lookalike rails are interleaved after every few discovery rails.
 */
namespace GarreLor.Domain.Personalization;

public sealed record RailDescriptor(
    HomeRailKind Kind,
    string Key,
    string SubjectName,
    int? ParentCategoryId,
    double BaseScore,
    double Novelty);

public static class RailRanker
{
    /// <summary>
    /// The penalty is subtracted rather than scaled, so it changes the order only when two scores
    /// differ by less than 0.15.
    /// </summary>
    private const double DiversityPenalty = 0.15;

    public static IReadOnlyList<RailDescriptor> Order(
        IReadOnlyList<RailDescriptor> discovery,
        IReadOnlyList<RailDescriptor> lookalikeRails,
        int lookalikeCadence)
    {
        var remaining = discovery.OrderByDescending(r => r.BaseScore * r.Novelty).ToList();
        var ordered = new List<RailDescriptor>();
        int? lastScope = null;

        while (remaining.Count > 0)
        {
            var best = remaining[0];
            var bestScore = double.NegativeInfinity;

            foreach (var candidate in remaining)
            {
                var score = candidate.BaseScore * candidate.Novelty;

                // A rail with a null parent is never penalized. Picking one also clears the scope,
                // so the next pick is not penalized either.
                if (lastScope is not null && candidate.ParentCategoryId == lastScope)
                {
                    score -= DiversityPenalty;
                }

                // The strict comparison keeps the earlier candidate on ties. For example, with A
                // 0.9 in parent 1, B 0.8 in parent 1 and C 0.7 in parent 2, after A the rail B
                // scores 0.65 and C scores 0.7, so the order is A, C, B.
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }

            remaining.Remove(best);
            ordered.Add(best);
            lastScope = best.ParentCategoryId;
        }

        // A cadence of zero or less, or no lookalikes, returns the discovery order alone and drops
        // nothing from it.
        if (lookalikeCadence <= 0 || lookalikeRails.Count == 0)
        {
            return ordered;
        }

        var final = new List<RailDescriptor>(ordered.Count + lookalikeRails.Count);
        var lookalikeQueue = new Queue<RailDescriptor>(lookalikeRails);

        for (var i = 0; i < ordered.Count; i++)
        {
            final.Add(ordered[i]);

            // With a cadence of 2, a lookalike follows discovery rails 2, 4, 6 and so on.
            // Lookalikes left over after that are appended at the end in their given order.
            if ((i + 1) % lookalikeCadence == 0 && lookalikeQueue.Count > 0)
            {
                final.Add(lookalikeQueue.Dequeue());
            }
        }

        while (lookalikeQueue.Count > 0)
        {
            final.Add(lookalikeQueue.Dequeue());
        }

        return final;
    }
}
