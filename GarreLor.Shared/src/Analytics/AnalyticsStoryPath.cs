/*
 * Parses a request path under /stories/ into a story key: a positive all-digit first segment
 * becomes a numeric id, any other non-empty segment becomes a slug, and a "page" segment in any
 * letter case is rejected.
 */
namespace GarreLor.Shared.Analytics;

public static class AnalyticsStoryPath
{
    const string Prefix = "/stories/";
    const string ReservedPagerSegment = "page";

    public static bool TryExtractKey(string? path, out StoryPathKey key)
    {
        key = default;
        if (string.IsNullOrEmpty(path)) return false;
        if (!path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)) return false;

        var rest = path[Prefix.Length..];
        if (rest.Length == 0) return false;

        // Only the first segment matters, so "/stories/42/chapter" yields id 42.
        var firstSlash = rest.IndexOf('/');
        var segment = firstSlash >= 0 ? rest[..firstSlash] : rest;
        if (segment.Length == 0) return false;

        var query = segment.IndexOf('?');
        if (query >= 0) segment = segment[..query];
        if (segment.Length == 0) return false;

        // Decoding runs after the query is cut, so "%3F" stays part of the slug.
        var decoded = Uri.UnescapeDataString(segment);
        if (string.Equals(decoded, ReservedPagerSegment, StringComparison.OrdinalIgnoreCase))
            return false;

        // The digit check comes first so "+5" stays a slug; "0" and digit strings that overflow
        // int also fall through to a slug.
        if (IsAllDigits(decoded) && int.TryParse(decoded, out var id) && id > 0)
        {
            key = StoryPathKey.FromId(id);
            return true;
        }

        key = StoryPathKey.FromSlug(decoded);
        return true;
    }

    static bool IsAllDigits(string s)
    {
        foreach (var c in s)
            if (c < '0' || c > '9') return false;
        return s.Length > 0;
    }
}

public readonly partial record struct StoryPathKey(int? Id, string? Slug)
{
    public static StoryPathKey FromId(int id) => new(id, null);
    public static StoryPathKey FromSlug(string slug) => new(null, slug);
}
