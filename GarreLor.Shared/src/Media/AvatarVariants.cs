using System.Text.RegularExpressions;

namespace GarreLor.Shared.Media;

/// <summary>
/// Single source of truth for the avatar responsive-image recipe — the counterpart of
/// <see cref="CoverVariants"/>: the allowed widths, the variant cache filename and the
/// width-bearing variant URLs.
/// </summary>
public static class AvatarVariants
{
    public const int SmallWidth = 96;
    public const int MediumWidth = 144;
    public const int LargeWidth = 256;

    /// <summary>Query parameter that carries the requested variant width.</summary>
    public const string WidthQueryParam = "w";
    public const int WebpQuality = 85;

    /// <summary>
    /// Path prefix of the proxied local avatar route.
    /// </summary>
    public const string AvatarProxyPrefix = "/media/avatars/";

    // Servable avatar blob: ASCII letters, digits and hyphens, with a .png or .webp extension.
    public static readonly Regex ServableBlobPattern = new(
        @"^[A-Za-z0-9-]+\.(png|webp)$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Must stay ascending: DefaultWidthFor returns the first width that is large enough.
    /// </summary>
    private static readonly int[] s_allowedWidths = [SmallWidth, MediumWidth, LargeWidth];

    public static bool IsServableBlob(string blob) => ServableBlobPattern.IsMatch(blob);

    /// <summary>
    /// Allowed avatar widths, ascending.
    /// </summary>
    public static IReadOnlyList<int> AllowedWidths => s_allowedWidths;

    public static bool IsAllowedWidth(int width) => Array.IndexOf(s_allowedWidths, width) >= 0;

    /// <summary>
    /// Smallest allowed avatar width that covers a CSS-px rendered width at 2× display
    /// (<c>cssPixelSize × 2</c>). Falls back to the largest allowed width.
    /// </summary>
    public static int DefaultWidthFor(int cssPixelSize)
    {
        // Multiplied as long so a huge cssPixelSize cannot overflow int; e.g. 60 css px needs 120,
        // which picks 144.
        var required = cssPixelSize * 2L;

        foreach (var width in s_allowedWidths)
        {
            if (width >= required)
                return width;
        }

        // Anything above 512 css px, needing more than 256, still gets the largest width rather
        // than failing.
        return LargeWidth;
    }

    /// <summary>
    /// The webp cache filename for avatar <paramref name="blobName"/> at <paramref name="width"/>.
    /// The name carries the width and the encode quality, so a recipe change never serves a
    /// variant cached under the old one.
    /// </summary>
    public static string VariantBlobName(string blobName, int width)
    {
        // Only one trailing .png or .webp is stripped, case-insensitively; e.g. "0-abc.png" at 144
        // becomes "0-abc.w144q85.webp".
        var stem = blobName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
            ? blobName[..^".png".Length]
            : blobName.EndsWith(".webp", StringComparison.OrdinalIgnoreCase)
                ? blobName[..^".webp".Length]
                : blobName;

        return $"{stem}.w{width}q{WebpQuality}.webp";
    }

    /// <summary>
    /// Builds the explicit responsive-image URL for a blob-relative avatar path.
    /// </summary>
    /// <param name="avatarUrl">Blob-relative path, e.g. <c>"/media/avatars/0-abc.png"</c>.</param>
    /// <param name="width">Requested width (one of <see cref="AllowedWidths"/>).</param>
    /// <returns>The width-bearing URL, or the source path untouched when the
    /// width is not allowed or the path is not a servable avatar.</returns>
    public static string WithWidth(string? avatarUrl, int width)
    {
        // Either check failing returns the input unchanged, with null becoming an empty string, so
        // callers never get a width query on a foreign URL.
        if (!IsAllowedWidth(width)
            || !TryGetServableAvatarProxyUrl(avatarUrl, out var trimmed))
        {
            return avatarUrl ?? string.Empty;
        }

        return $"{trimmed}?{WidthQueryParam}={width}";
    }

    /// <summary>
    /// Width-bearing URLs for every allowed width of the avatar, ascending, paired with the width
    /// each names — the parts of an assembled <c>srcset</c>. Empty when <paramref name="avatarUrl"/>
    /// is not a servable local avatar.
    /// </summary>
    public static IReadOnlyList<(string Descriptor, int Width)> SrcSetCandidates(string? avatarUrl)
    {
        if (!TryGetServableAvatarProxyUrl(avatarUrl, out var trimmed))
            return [];

        return [.. s_allowedWidths.Select(width => (Descriptor: $"{trimmed}?{WidthQueryParam}={width}", Width: width))];
    }

    private static bool TryGetServableAvatarProxyUrl(string? avatarUrl, out string trimmedUrl)
    {
        trimmedUrl = string.Empty;
        if (string.IsNullOrWhiteSpace(avatarUrl))
            return false;

        var trimmed = avatarUrl.Trim();
        // The prefix match is ordinal and case-sensitive, and the rest must match the blob
        // pattern, which rules out subfolders, query strings and traversal segments.
        if (!trimmed.StartsWith(AvatarProxyPrefix, StringComparison.Ordinal))
            return false;

        if (!IsServableBlob(trimmed[AvatarProxyPrefix.Length..]))
            return false;

        trimmedUrl = trimmed;
        return true;
    }
}
