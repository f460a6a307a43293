namespace GarreLor.Domain.Entities;

/// <summary>
/// The set of valid recommendation source tags.
/// </summary>
public static class RecommendationSources
{
    /// <summary>
    /// Tag for collaborative recommendations.
    /// </summary>
    public const string Collab = "collab";
    /// <summary>
    /// Tag for the popularity fallback used when no collaborative result exists.
    /// </summary>
    public const string PopularFallback = "popular_fallback";

    /// <summary>
    /// Every valid tag; a new constant must be added here too or IsValid rejects it.
    /// </summary>
    public static readonly string[] All = [Collab, PopularFallback];

    /// <summary>
    /// Exact, case-sensitive match against All; a null argument returns false since no entry is
    /// null.
    /// </summary>
    public static bool IsValid(string source) => Array.IndexOf(All, source) >= 0;
}
