/*
 * Turns an interest profile into candidate home-page rail descriptors of the kind RailRanker.Order
 * sorts. Categories at or above the affinity threshold each get a category rail. The strongest few
 * also get new-release, trending and top-rated rails at reduced scores. The top three authors get
 * follow rails, and a strong length preference adds one length rail.
 */
namespace GarreLor.Domain.Personalization;

public sealed record CategoryRef(int Id, string Slug, string Name, int? ParentId);

public static class RailGenerators
{
    public static IReadOnlyList<RailDescriptor> Generate(
        InterestProfile profile,
        IReadOnlyDictionary<int, CategoryRef> categories,
        double minCategoryAffinity,
        int topScopedCategories)
    {
        var rails = new List<RailDescriptor>();

        // Categories missing from the lookup are skipped, so the indexer calls below cannot throw.
        // The sort is stable, so tied affinities keep dictionary enumeration order.
        var topCategories = profile.CategoryAffinity
            .Where(kv => kv.Value >= minCategoryAffinity && categories.ContainsKey(kv.Key))
            .OrderByDescending(kv => kv.Value)
            .ToList();

        foreach (var (categoryId, affinity) in topCategories)
        {
            var def = categories[categoryId];
            rails.Add(new RailDescriptor(
                HomeRailKind.Category,
                def.Slug,
                def.Name,
                def.ParentId,
                BaseScore: affinity,
                Novelty: 1.0));
        }

        // A topScopedCategories of zero or less adds nothing. For affinity 0.8, the three scoped
        // rails score 0.56, 0.52 and 0.48, which ranks them below their category rail.
        foreach (var (categoryId, affinity) in topCategories.Take(topScopedCategories))
        {
            var def = categories[categoryId];

            rails.Add(new RailDescriptor(
                HomeRailKind.NewReleases,
                def.Slug,
                def.Name,
                def.ParentId,
                BaseScore: affinity * 0.7,
                Novelty: 1.0));

            rails.Add(new RailDescriptor(
                HomeRailKind.TrendingScoped,
                def.Slug,
                def.Name,
                def.ParentId,
                BaseScore: affinity * 0.65,
                Novelty: 1.0));

            rails.Add(new RailDescriptor(
                HomeRailKind.TopRatedScoped,
                def.Slug,
                def.Name,
                def.ParentId,
                BaseScore: affinity * 0.6,
                Novelty: 1.0));
        }

        // Author rails skip the affinity threshold. They use the id as key, an empty name and no
        // parent category, so the ranker's diversity penalty never applies to them.
        foreach (var (authorId, affinity) in profile.AuthorAffinity.OrderByDescending(kv => kv.Value).Take(3))
        {
            rails.Add(new RailDescriptor(
                HomeRailKind.AuthorFollow,
                authorId.ToString(),
                string.Empty,
                null,
                BaseScore: affinity * 0.8,
                Novelty: 1.0));
        }

        if (profile.LengthPreference.Count > 0)
        {
            var strongest = profile.LengthPreference.OrderByDescending(kv => kv.Value).First();

            // Only a preference of at least 0.5 adds the rail, and then at a fixed score of 0.4
            // whatever its strength. The bucket name serves as both key and title, and First keeps
            // the earliest of tied buckets.
            if (strongest.Value >= 0.5)
            {
                rails.Add(new RailDescriptor(
                    HomeRailKind.LengthMatched,
                    strongest.Key.ToString(),
                    strongest.Key.ToString(),
                    null,
                    BaseScore: 0.4,
                    Novelty: 1.0));
            }
        }

        return rails;
    }
}
