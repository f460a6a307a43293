namespace GarreLor.Shared.Media;

/// <summary>
/// Single source of truth for the story-cover responsive-image recipe: the allowed cover widths,
/// the variant cache filename and the width-bearing variant URLs.
/// </summary>
/// <remarks>
/// This class covers story covers only; avatars have their own recipe in <see cref="AvatarVariants"/>.
/// </remarks>
public static class CoverVariants
{
    // Card width: the higher-fidelity end of the responsive `srcset`.
    public const int CardWidth = 440;

    // Smaller card width.
    public const int SmallCardWidth = 320;

    // Widget export width.
    public const int WidgetCoverWidth = 320;

    // Native audio-player artwork width.
    public const int NativeArtworkWidth = 440;

    /// <summary>Query parameter that carries the requested variant width.</summary>
    public const string WidthQueryParam = "w";

    /// <summary>WebP encode quality of cover variants.</summary>
    public const int WebpQuality = 70;

    /// <summary>
    /// Ascending order matters because srcset candidates are emitted in this order; the widget and
    /// artwork widths reuse these values and are not separately allowed.
    /// </summary>
    private static readonly int[] s_allowedWidths = [SmallCardWidth, CardWidth];

    /// <summary>
    /// Allowed cover widths, ascending.
    /// </summary>
    public static IReadOnlyList<int> AllowedWidths => s_allowedWidths;

    public static bool IsAllowedWidth(int width) => Array.IndexOf(s_allowedWidths, width) >= 0;

    /// <summary>
    /// The webp cache filename for cover <paramref name="blobName"/> at <paramref name="width"/>.
    /// The width and the encode quality are embedded before the webp extension, so different
    /// widths and recipes never share a cache name.
    /// </summary>
    public static string VariantBlobName(string blobName, int width)
    {
        // Only .png is stripped, matching covers being .png only; e.g. "abc.png" at 440 becomes
        // "abc.w440q70.webp".
        var stem = blobName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
            ? blobName[..^".png".Length]
            : blobName;

        return $"{stem}.w{width}q{WebpQuality}.webp";
    }

    /// <summary>
    /// Helper for the single card-width URL. Code that needs the responsive `srcset` should use
    /// <see cref="WithWidth"/> over <see cref="AllowedWidths"/>.
    /// </summary>
    public static string WithCardWidth(string? coverUrl) => WithWidth(coverUrl, CardWidth);

    /// <summary>
    /// Builds the explicit width-bearing responsive-image URL for a blob-relative cover path. Falls
    /// back to the source URL untouched when the width is not allowed or the path is not a servable
    /// cover.
    /// </summary>
    /// <param name="coverUrl">Blob-relative path, e.g. <c>"/media/covers/abc.png"</c>.</param>
    /// <param name="width">Requested width (one of <see cref="AllowedWidths"/>).</param>
    public static string WithWidth(string? coverUrl, int width)
    {
        // A disallowed width such as 500 or a non-cover path returns the input unchanged, with
        // null becoming an empty string.
        if (!IsAllowedWidth(width)
            || !TryGetServableCoverProxyUrl(coverUrl, out var trimmed))
        {
            return coverUrl ?? string.Empty;
        }

        return $"{trimmed}?{WidthQueryParam}={width}";
    }

    /// <summary>
    /// Width-bearing URLs for every allowed width of the cover, ascending, paired with the width each
    /// names — the parts of an assembled <c>srcset</c>. Empty when <paramref name="coverUrl"/> is not
    /// a servable local cover.
    /// </summary>
    public static IReadOnlyList<(string Descriptor, int Width)> SrcSetCandidates(string? coverUrl)
    {
        if (!TryGetServableCoverProxyUrl(coverUrl, out var trimmed))
            return [];

        return [.. s_allowedWidths.Select(width => (Descriptor: $"{trimmed}?{WidthQueryParam}={width}", Width: width))];
    }

    private static bool TryGetServableCoverProxyUrl(string? coverUrl, out string trimmedUrl)
    {
        trimmedUrl = string.Empty;
        if (string.IsNullOrWhiteSpace(coverUrl))
            return false;

        var trimmed = coverUrl.Trim();
        // Servability is defined by CoverUrlResolver, so the two classes share one prefix and blob
        // rule.
        if (!trimmed.StartsWith(CoverUrlResolver.CoverProxyPrefix, StringComparison.Ordinal))
            return false;

        if (!CoverUrlResolver.IsServableBlob(trimmed[CoverUrlResolver.CoverProxyPrefix.Length..]))
            return false;

        trimmedUrl = trimmed;
        return true;
    }
}
