namespace GarreLor.Shared.Search;

/// <summary>
/// Turns a raw search query into its lowercased whitespace tokens, order-preserved and de-duplicated.
/// The single owner of the ToLowerInvariant + split(whitespace) step, so every search backend tokenises
/// identically.
/// </summary>
public static class SearchQueryTokenizer
{
    /// <summary>Whitespace tokens of the lowercased <paramref name="query"/>, distinct and order-preserved.
    /// Null/empty/whitespace input yields an empty list.</summary>
    public static IReadOnlyList<string> Tokenize(string? query)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            return [];
        }

        // Null separator splits on any Unicode whitespace; Distinct keeps the first occurrence, so
        // "Cat cat dog" gives ["cat", "dog"].
        return query.ToLowerInvariant()
            .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
            .Distinct()
            .ToList();
    }
}
