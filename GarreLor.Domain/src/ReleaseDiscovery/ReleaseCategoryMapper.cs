namespace GarreLor.Domain.ReleaseDiscovery;

/// <summary>
/// Maps provider genre names onto this codebase's own category slugs, and
/// optionally refines the result by keywords.
///
/// <para>
/// An unmapped genre returns <see langword="null"/>, never a new category.
/// </para>
/// </summary>
public static class ReleaseCategoryMapper
{
    // Lower rank wins when several genres match.
    private const int RankSpecific = 0;
    private const int RankDefault = 1;

    /// <summary>
    /// Minimum keyword score a keyword-route path needs before it replaces
    /// the genre-only match.
    /// </summary>
    public const int MinimumKeywordEvidence = 2;

    // Genre names are matched case-insensitively as substrings of the
    // candidate's genre strings.
    private static readonly (string Genre, string Slug, int Rank)[] s_map =
    [
        ("science fiction", "sci-fi",             RankSpecific),
        ("sci-fi",          "sci-fi",             RankSpecific),
        ("fantasy",         "fantasy",            RankDefault),
        ("horror",          "horror",             RankSpecific),
        ("thriller",        "thriller",           RankDefault),
        ("crime",           "mystery/crime",      RankSpecific),
        ("mystery",         "mystery",            RankDefault),
        ("romance",         "romance",            RankDefault),
        ("animation",       "children",           RankSpecific),
        ("family",          "children",           RankSpecific),
        ("kids",            "children",           RankSpecific),
        ("adventure",       "adventure",          RankDefault),
        ("action",          "adventure",          RankDefault),
        ("comedy",          "humor",              RankDefault),
        ("drama",           "drama",              RankDefault),
        ("history",         "historical-fiction", RankDefault),
        ("war",             "historical-fiction", RankDefault),
        ("western",         "western",            RankSpecific),
        ("documentary",     "non-fiction",        RankDefault),
    ];

    /// <summary>
    /// The best-matching slug for the candidate's genre strings, ignoring
    /// keywords.
    /// </summary>
    /// <param name="genres">The candidate's genre-name strings.</param>
    /// <returns>The best-matching slug, or <see langword="null"/> if none of
    /// the genres is in the map.</returns>
    public static string? Map(IReadOnlyList<string> genres) => Resolve(genres, keywords: null)?.Slug;

    /// <summary>
    /// Resolve the best <see cref="ReleaseCategoryMatch"/> for a candidate's
    /// genre strings and keyword strings. The genre match sets the top-level
    /// anchor; a keyword-route path under that anchor replaces it only when
    /// its score reaches <see cref="MinimumKeywordEvidence"/> and is not tied.
    /// </summary>
    public static ReleaseCategoryMatch? Resolve(
        IReadOnlyList<string> genres, IReadOnlyList<string>? keywords)
    {
        string? topSlug = null;
        var bestRank = int.MaxValue;

        foreach (var genre in genres)
        {
            // Blank genre strings are skipped rather than matched, since every map entry would
            // fail on them anyway.
            if (string.IsNullOrWhiteSpace(genre))
            {
                continue;
            }

            // Matching is by substring, so "Science Fiction & Fantasy" hits both "science fiction"
            // and "fantasy"; the specific rank of sci-fi wins.
            foreach (var (genreName, slug, rank) in s_map)
            {
                // Strictly lower rank only: among equal ranks the first
                // match found keeps its place.
                if (rank < bestRank
                    && genre.Contains(genreName, StringComparison.OrdinalIgnoreCase))
                {
                    topSlug = slug;
                    bestRank = rank;
                }
            }
        }

        if (topSlug is null)
        {
            return null;
        }

        // Map targets such as "mystery/crime" are already paths, so this match may have two
        // segments and TopLevelSlug "mystery".
        var match = ReleaseCategoryMatch.FromPath(topSlug);

        // Without keywords the genre-only match is final.
        if (keywords is null || keywords.Count == 0)
        {
            return match;
        }

        // Keyword routes are scored only under the genre's top-level slug, so keywords refine the
        // genre result but never move it to another top-level category.
        var scores = ReleaseKeywordCategoryMap.ScoreCandidates(match.TopLevelSlug, keywords);
        if (scores.Count == 0)
        {
            return match;
        }

        string? bestPath = null;
        var bestScore = 0;
        var runnerUpScore = 0;

        foreach (var (path, score) in scores)
        {
            // Only a strictly higher score takes first place, so among equal scores the earlier
            // path stays as bestPath and the tie then shows up as runnerUpScore equal to
            // bestScore.
            if (score > bestScore)
            {
                runnerUpScore = bestScore;
                bestScore = score;
                bestPath = path;
            }
            else if (score > runnerUpScore)
            {
                runnerUpScore = score;
            }
        }

        // A tie for the top score keeps the genre match, since neither path has the edge; so does
        // a best score below MinimumKeywordEvidence.
        if (bestPath is null || bestScore < MinimumKeywordEvidence || bestScore == runnerUpScore)
        {
            return match;
        }

        return ReleaseCategoryMatch.FromPath(bestPath);
    }

    /// <summary>
    /// Every distinct slug (last path segment) of <see cref="AllPaths"/>.
    /// </summary>
    public static IReadOnlyList<string> AllSlugs() =>
        AllPaths().Select(p => p[(p.LastIndexOf('/') + 1)..]).Distinct(StringComparer.Ordinal).ToList();

    /// <summary>
    /// Every category-relative path this codebase can stamp — the genre-map
    /// targets plus the keyword-route paths, combined and deduplicated.
    /// </summary>
    public static IReadOnlyList<string> AllPaths() =>
        s_map.Select(m => m.Slug)
            .Concat(ReleaseKeywordCategoryMap.AllPaths())
            .Distinct(StringComparer.Ordinal)
            .ToList();
}

/// <summary>
/// A resolved release category — multi-segment path plus convenience slug
/// properties.
/// </summary>
public sealed class ReleaseCategoryMatch
{
    /// <summary>
    /// Maximum path depth.
    /// </summary>
    public const int MaxPathSegments = 4;

    /// <param name="pathSegments">1..<see cref="MaxPathSegments"/> slugs,
    /// top-level first.</param>
    private ReleaseCategoryMatch(IReadOnlyList<string> pathSegments) => PathSegments = pathSegments;

    /// <summary>The leaf slug — the last path segment.</summary>
    public string Slug => PathSegments[^1];

    /// <summary>
    /// Holds one to MaxPathSegments non-empty, trimmed slugs, top level first; FromPath is the only
    /// way to build one.
    /// </summary>
    public IReadOnlyList<string> PathSegments { get; }

    /// <summary>The first path segment.</summary>
    public string TopLevelSlug => PathSegments[0];

    /// <summary>Path depth (0 = flat top-level only).</summary>
    public int Depth => PathSegments.Count - 1;

    /// <summary>
    /// True for a multi-segment path.
    /// </summary>
    public bool IsDeep => PathSegments.Count > 1;

    /// <summary>Full path, <c>/</c>-joined — equals <see cref="Slug"/> for a
    /// flat (depth-0) match.</summary>
    public string Path => string.Join('/', PathSegments);

    /// <summary>The category page's site-relative URL — every segment
    /// <see cref="Uri.EscapeDataString">percent-escaped</see> individually.
    /// Leading slash included.</summary>
    public string CategoryRelativeUrl =>
        "/category/" + string.Join('/', PathSegments.Select(Uri.EscapeDataString));

    /// <param name="path">1..<see cref="MaxPathSegments"/> non-empty
    /// <c>/</c>-separated slugs (no leading/trailing slash).</param>
    /// <exception cref="ArgumentException"/>
    public static ReleaseCategoryMatch FromPath(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        // TrimEntries means " a / b " becomes "a" and "b"; a leading, trailing or doubled slash
        // leaves an empty segment, which is rejected below.
        var segments = path.Split('/', StringSplitOptions.TrimEntries);
        // Split never returns zero entries after the whitespace check, so in practice this only
        // catches paths deeper than MaxPathSegments.
        if (segments.Length is 0 or > MaxPathSegments)
        {
            throw new ArgumentException(
                $"Category path '{path}' has {segments.Length} segments; the browse route accepts " +
                $"1 to {MaxPathSegments}.", nameof(path));
        }

        if (segments.Any(string.IsNullOrEmpty))
        {
            throw new ArgumentException($"Category path '{path}' contains an empty segment.", nameof(path));
        }

        return new ReleaseCategoryMatch(segments);
    }
}
