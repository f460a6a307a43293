namespace GarreLor.Shared.Media;

/// <summary>
/// Resolves the raw <c>HeroImageUrl</c> of a messageboard category into a value the web client can
/// actually fetch.
/// </summary>
/// <remarks>
/// The stored value is either an absolute URL or a bare filename under
/// <c>/media/category-heroes/</c>, which needs the directory prefix added.
/// </remarks>
public static class CategoryHeroUrl
{
    /// <summary>
    /// The client-fetchable URL for <paramref name="raw"/>, or null when there is no usable value.
    /// A stored absolute URL, and a value that already carries a path, pass through untouched; a
    /// bare filename gets the category-heroes directory prepended.
    /// </summary>
    public static string? ToClientUrl(string? raw)
    {
        // Null, empty and whitespace-only all mean no hero image.
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        // Any value starting with "http" in any case, even a bare name like "httpfoo.png", or
        // starting with "/", is returned as is without trimming.
        if (raw.StartsWith("http", StringComparison.OrdinalIgnoreCase) || raw.StartsWith('/'))
            return raw;

        return "/media/category-heroes/" + raw;
    }
}
