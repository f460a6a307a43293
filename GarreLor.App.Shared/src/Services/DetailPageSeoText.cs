namespace GarreLor.App.Shared.Services;

/// <summary>
/// Shared title length policy for the detail pages. The <c>&lt;title&gt;</c> budget is 45-60
/// characters. <see cref="BuildTitle"/> tries the genre-bearing candidates first, then the
/// genre-free ones, picking the first in the band, else the longest that fits, else a
/// word-boundary-truncated subject under the last genre-free template.
/// </summary>
public static class DetailPageSeoText
{
    /// <summary>
    /// The maximum <c>&lt;title&gt;</c> length.
    /// </summary>
    public const int MaxTitleLength = 60;

    public const int MinTitleLength = 45;

    // A genre must be carried by at least two stories AND at least a third of all stories to count
    // as dominant.
    private const int DominantGenreMinimumCount = 2;
    private const double DominantGenreMinimumShare = 1.0 / 3.0;

    /// <summary>
    /// Builds a page title from the candidate templates: the first candidate inside the 45-60 band,
    /// otherwise the longest candidate that fits, otherwise the subject truncated at a word boundary
    /// under the last genre-free template.
    /// </summary>
    /// <param name="subject">The page subject.</param>
    /// <param name="genre">The page's genre, or null/whitespace when the page has none.</param>
    /// <param name="genreTemplates">
    /// Genre-bearing candidate formats in rung order, each taking the subject then the genre.
    /// Ignored when <paramref name="genre"/> is blank.
    /// </param>
    /// <param name="plainTemplates">
    /// Genre-free candidate formats in rung order, each taking only the subject. Must be
    /// non-empty; the final entry is used for the truncated-subject fallback.
    /// </param>
    public static string BuildTitle(
        string subject,
        string? genre,
        IReadOnlyList<string> genreTemplates,
        IReadOnlyList<string> plainTemplates)
    {
        ArgumentNullException.ThrowIfNull(genreTemplates);
        ArgumentNullException.ThrowIfNull(plainTemplates);
        if (plainTemplates.Count == 0)
        {
            throw new ArgumentException("At least one genre-free template is required.", nameof(plainTemplates));
        }

        var cleanSubject = CollapseWhitespace(subject);
        // Genre candidates come first, so a genre-bearing title in the band beats any plain one.
        var candidates = new List<string>(genreTemplates.Count + plainTemplates.Count);
        if (!string.IsNullOrWhiteSpace(genre))
        {
            var cleanGenre = CollapseWhitespace(genre);
            foreach (var template in genreTemplates)
            {
                candidates.Add(string.Format(template, cleanSubject, cleanGenre));
            }
        }

        foreach (var template in plainTemplates)
        {
            candidates.Add(string.Format(template, cleanSubject));
        }

        // A title that lands inside the 45-60 band wins.
        var inBand = SeoTextLadder.FirstInBand(candidates, MinTitleLength, MaxTitleLength);
        if (inBand is not null)
        {
            return inBand;
        }

        // Otherwise the longest form that still fits the budget.
        var fitting = SeoTextLadder.LongestThatFits(candidates, MaxTitleLength);
        if (fitting.Length > 0)
        {
            return fitting;
        }

        // Absolute fallback: truncate the subject at a word boundary under the last template.
        var fallbackTemplate = plainTemplates[^1];
        // Formatting with an empty subject measures the template's fixed text; e.g. a 14-character
        // frame leaves 60 - 14 = 46 for the subject.
        var frameWidth = string.Format(fallbackTemplate, string.Empty).Length;
        // Clamped at 0 so a frame wider than 60 cannot produce a negative budget for slicing.
        var subjectBudget = Math.Max(MaxTitleLength - frameWidth, 0);
        var onBoundary = SeoTextTruncation.OnWordBoundary(cleanSubject, subjectBudget);
        var subjectCut = SeoTextTruncation.TrimDanglingTail(onBoundary);
        if (subjectCut.Length == 0)
        {
            // A single over-long word has no interior boundary to honour — cut it at the budget.
            subjectCut = onBoundary.Length > 0
                ? onBoundary
                : (cleanSubject.Length <= subjectBudget ? cleanSubject : cleanSubject[..subjectBudget]);
        }

        return string.Format(fallbackTemplate, subjectCut);
    }

    /// <summary>
    /// Returns the most common story genre when it is carried by at least two stories AND at least a
    /// third of all stories; null when no genre passes that bar.
    /// </summary>
    public static string? ResolveDominantGenre(IEnumerable<string> storyCategories)
    {
        ArgumentNullException.ThrowIfNull(storyCategories);
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        var total = 0;
        foreach (var category in storyCategories)
        {
            if (string.IsNullOrWhiteSpace(category))
            {
                continue;
            }

            var genre = CollapseWhitespace(category);
            // Keys are whitespace-collapsed and case-sensitive, so "Sci Fi" and "sci fi" count as
            // different genres.
            counts[genre] = counts.TryGetValue(genre, out var count) ? count + 1 : 1;
            total++;
        }

        if (total == 0)
        {
            return null;
        }

        // Ordered by count desc, name asc, so ties resolve deterministically.
        var dominant = counts.OrderByDescending(pair => pair.Value).ThenBy(pair => pair.Key, StringComparer.Ordinal).First();
        // Example: 3 of 9 stories share a genre, 3/9 = 1/3 passes; 1 of 2 fails the count rule
        // despite a 50% share.
        if (dominant.Value < DominantGenreMinimumCount ||
            (double)dominant.Value / total < DominantGenreMinimumShare)
        {
            return null;
        }

        return dominant.Key;
    }

    private static string CollapseWhitespace(string value)
        => string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : string.Join(' ', value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
}
