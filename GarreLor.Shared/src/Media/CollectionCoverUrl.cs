namespace GarreLor.Shared.Media;

/// <summary>
/// The client-fetchable URL of a collection cover, whatever form the value arrived in.
/// </summary>
/// <remarks>
/// A bare blob filename needs the directory prefix added, exactly as
/// <see cref="CategoryHeroUrl"/> does for hero pics.
/// </remarks>
public static class CollectionCoverUrl
{
    /// <summary>
    /// The client-fetchable URL for <paramref name="raw"/>, or null when there is no usable value.
    /// A stored absolute URL, and a value that already carries a path, pass through untouched; a
    /// bare filename gets the collection-covers prefix prepended.
    /// </summary>
    public static string? ToClientUrl(string? raw)
    {
        // Null or whitespace yields null rather than a fallback cover.
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        // Same rule as CategoryHeroUrl: "http"-prefixed or rooted values pass through untrimmed,
        // so both classes must change together.
        if (raw.StartsWith("http", StringComparison.OrdinalIgnoreCase) || raw.StartsWith('/'))
            return raw;

        return "/media/collection-covers/" + raw;
    }
}
