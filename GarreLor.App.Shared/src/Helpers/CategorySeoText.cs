using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Helpers;

/// <summary>
/// Title and meta description of the category pages. Titles follow the detail-page band
/// (<see cref="DetailPageSeoText.MinTitleLength"/>-<see cref="DetailPageSeoText.MaxTitleLength"/>),
/// descriptions the <see cref="SeoTextLadder"/> band of 120-160 characters.
/// </summary>
public static class CategorySeoText
{
    private const int MaxDescriptionLength = SeoTextLadder.DefaultMaxLength;

    /// <summary>One description in three lengths; each is a format taking name, story count and summary.</summary>
    public sealed record BrandedDescriptionLadder(string Full, string Mid, string Short)
    {
        internal IEnumerable<string> Format(params object?[] args) =>
            new[] { Full, Mid, Short }.Select(f => string.Format(f, args));
    }

    /// <summary>
    /// The ancestor that tells a category apart from another of the same name: the parent when
    /// another category carries the same name, the grandparent when the same name also sits under
    /// a parent of the same name; null when the name is unique.
    /// </summary>
    public static string? ResolveDisambiguatingAncestorName(
        string displayName,
        string? parentName,
        string? grandparentName,
        IEnumerable<(string Name, string? ParentName)> allPairs)
    {
        var sameName = allPairs
            .Where(p => string.Equals(p.Name, displayName, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (sameName.Count <= 1 || string.IsNullOrWhiteSpace(parentName)) return null;

        var sameParent = sameName.Count(p => string.Equals(p.ParentName, parentName, StringComparison.OrdinalIgnoreCase));
        return sameParent > 1 && !string.IsNullOrWhiteSpace(grandparentName) ? grandparentName : parentName;
    }

    /// <summary>
    /// The page title: the root forms ({0} = name) without an ancestor, the child forms
    /// ({0} = name, {1} = ancestor) with one; the first in the title band, else the longest that
    /// fits, else the shortest form.
    /// </summary>
    public static string BuildTitle(
        string displayName,
        string? ancestorName,
        string rootFull,
        string rootShort,
        string childFull,
        string childMid,
        string childShort,
        string childBare)
    {
        var candidates = string.IsNullOrWhiteSpace(ancestorName)
            ? new[] { rootFull, rootShort }.Select(f => string.Format(f, displayName)).ToList()
            : new[] { childFull, childMid, childShort, childBare }.Select(f => string.Format(f, displayName, ancestorName)).ToList();

        return SeoTextLadder.FirstInBand(candidates, DetailPageSeoText.MinTitleLength, DetailPageSeoText.MaxTitleLength)
            ?? NonEmpty(SeoTextLadder.LongestThatFits(candidates, DetailPageSeoText.MaxTitleLength))
            ?? candidates[^1];
    }

    /// <summary>
    /// The category's editorial description as meta description: whole when it fits 160
    /// characters, else cut to a complete clause (or a word boundary) plus "…".
    /// </summary>
    public static string BuildIntroDescription(string categoryDescription)
    {
        var text = categoryDescription.Trim();
        if (text.Length <= MaxDescriptionLength) return text;
        var cut = SeoTextTruncation.ToCompleteClause(text, MaxDescriptionLength - 1);
        if (cut.Length == 0)
            cut = SeoTextTruncation.TrimDanglingTail(SeoTextTruncation.OnWordBoundary(text, MaxDescriptionLength - 1));
        return cut + "…";
    }

    /// <summary>
    /// The generated meta description: the "browse" ladder when the category holds stories, the
    /// "discover" ladder when it holds none, each in its summary form when a summary is given;
    /// the first form in the 120-160 band, else the longest that fits, else the short form.
    /// </summary>
    public static string BuildDescription(
        string? summary,
        string displayName,
        int totalCount,
        BrandedDescriptionLadder browse,
        BrandedDescriptionLadder discover,
        BrandedDescriptionLadder browseWithSummary,
        BrandedDescriptionLadder discoverWithSummary)
    {
        var hasSummary = !string.IsNullOrWhiteSpace(summary);
        var ladder = totalCount > 0
            ? (hasSummary ? browseWithSummary : browse)
            : (hasSummary ? discoverWithSummary : discover);
        var candidates = ladder.Format(displayName, totalCount, summary?.Trim()).ToList();

        return SeoTextLadder.FirstInBand(candidates)
            ?? NonEmpty(SeoTextLadder.LongestThatFits(candidates))
            ?? candidates[^1];
    }

    private static string? NonEmpty(string text) => text.Length == 0 ? null : text;
}
