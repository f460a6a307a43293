namespace GarreLor.App.Shared.Services;

/// <summary>
/// Picks one of several phrasings of an SEO text (title, meta description), ordered longest to
/// shortest, by length. The default band is the meta-description band of 120-160 characters.
/// </summary>
public static class SeoTextLadder
{
    public const int DefaultMinLength = 120;

    public const int DefaultMaxLength = 160;

    /// <summary>The first candidate whose length lies inside [min, max]; null when none does.</summary>
    public static string? FirstInBand(IEnumerable<string> candidates, int minLength = DefaultMinLength, int maxLength = DefaultMaxLength) =>
        candidates.FirstOrDefault(c => c.Length >= minLength && c.Length <= maxLength);

    /// <summary>The longest candidate not over max; empty when every candidate is too long.</summary>
    public static string LongestThatFits(IEnumerable<string> candidates, int maxLength = DefaultMaxLength) =>
        candidates.Where(c => c.Length <= maxLength).OrderByDescending(c => c.Length).FirstOrDefault() ?? string.Empty;
}

/// <summary>Word-boundary truncation for SEO texts.</summary>
public static class SeoTextTruncation
{
    private static readonly char[] DanglingTail = [' ', ',', ';', ':', '-', '–', '—', '/', '(', '&'];

    /// <summary>
    /// The text itself when it fits the budget, otherwise the part before the last space inside
    /// the budget; empty when the first word alone is over budget.
    /// </summary>
    public static string OnWordBoundary(string text, int budget)
    {
        if (text.Length <= budget) return text;
        if (budget <= 0) return string.Empty;
        var cut = text.LastIndexOf(' ', Math.Min(budget, text.Length - 1));
        return cut <= 0 ? string.Empty : text[..cut].TrimEnd();
    }

    /// <summary>Drops a trailing separator a cut can leave ("Tales of love,", "Night -").</summary>
    public static string TrimDanglingTail(string text) => text.TrimEnd(DanglingTail);

    private static readonly char[] ClauseEnds = ['.', '!', '?', ';', ':', ','];

    /// <summary>
    /// The text up to the last clause end (". ! ? ; : ,") inside the budget, without that mark; the
    /// text itself when it fits; empty when no clause ends inside the budget.
    /// </summary>
    public static string ToCompleteClause(string text, int maxLen)
    {
        if (text.Length <= maxLen) return text;
        if (maxLen <= 0) return string.Empty;
        var end = text.LastIndexOfAny(ClauseEnds, maxLen);
        return end <= 0 ? string.Empty : TrimDanglingTail(text[..end]);
    }
}
