namespace GarreLor.Shared.Media;

/// <summary>
/// Width policy for reader hero-art derivatives.
/// </summary>
public static class HeroArtVariants
{
    public const int SmallWidth = 960;
    public const int MediumWidth = 1440;
    public const int FullWidth = 1792;

    private static readonly int[] s_generatedWidths = [SmallWidth, MediumWidth];

    /// <summary>Widths generated for hero art below the full asset.</summary>
    public static IReadOnlyList<int> GeneratedWidths => s_generatedWidths;

    /// <summary>
    /// Width-bearing descriptors for a reader-hero art filename: one per generated width, then the
    /// original at <see cref="FullWidth"/>. Empty unless the value is a .webp.
    /// </summary>
    public static IReadOnlyList<(string Descriptor, int Width)> SrcSetCandidates(string? artUrl)
    {
        if (string.IsNullOrWhiteSpace(artUrl))
            return Array.Empty<(string Descriptor, int Width)>();

        var trimmed = artUrl.Trim();
        if (!trimmed.EndsWith(".webp", StringComparison.OrdinalIgnoreCase))
            return Array.Empty<(string Descriptor, int Width)>();

        // For "a/hero.webp" this gives "a/hero-960w.webp", "a/hero-1440w.webp", then the original
        // at 1792. Those derivatives are assumed to exist; nothing is checked.
        var stem = trimmed[..^".webp".Length];
        var candidates = s_generatedWidths
            .Select(width => (Descriptor: $"{stem}-{width}w.webp", Width: width))
            .ToList();
        candidates.Add((trimmed, FullWidth));
        return candidates;
    }
}
