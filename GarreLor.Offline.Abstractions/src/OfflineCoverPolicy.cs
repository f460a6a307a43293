namespace GarreLor.Offline.Abstractions;

/// <summary>
/// Rules for cover-image storage keys.
/// </summary>
public static class OfflineCoverPolicy
{
    /// <summary>
    /// Path prefix of covers bundled with the app; these are never cached.
    /// </summary>
    public const string BundledCoverPrefix = "_content/GarreLor.App.Shared/images/offline/";

    public static bool ShouldCache(string? coverUrl)
    {
        if (string.IsNullOrWhiteSpace(coverUrl)) return false;
        // Both the relative prefix and its leading-slash form are checked, and the comparison is
        // ordinal, so case must match exactly.
        return !coverUrl.StartsWith(BundledCoverPrefix, StringComparison.Ordinal)
            && !coverUrl.StartsWith("/_content/GarreLor.App.Shared/images/offline/", StringComparison.Ordinal);
    }

    /// <summary>
    /// Whether a released story's remote cover URL should render as fallback:
    /// absent remote URL, or a remote (non-bundled) cover while served from cache.
    /// </summary>
    public static bool IsRemoteCoverUnreachable(string? remoteCoverUrl, bool servedFromCache)
    {
        if (string.IsNullOrWhiteSpace(remoteCoverUrl))
        {
            return true;
        }
        // With a non-empty URL, only a non-bundled cover served from cache is treated as
        // unreachable; bundled covers stay renderable.
        return servedFromCache && ShouldCache(remoteCoverUrl);
    }

    /// <summary>
    /// The extension is always .png, whatever type ContentTypeFor later reports for the stored
    /// bytes.
    /// </summary>
    public static string BlobPathFor(int storyId) => $"covers/{storyId}.png";

    /// <summary>
    /// Sniff a cover image's media type from its leading bytes, not from the
    /// response Content-Type.
    /// </summary>
    public static string ContentTypeFor(ReadOnlySpan<byte> header)
    {
        if (StartsWith(header, [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]))
        {
            return "image/png";
        }

        if (StartsWith(header, [0xFF, 0xD8, 0xFF]))
        {
            return "image/jpeg";
        }

        if (StartsWith(header, [0x47, 0x49, 0x46, 0x38]))
        {
            return "image/gif";
        }

        // WebP needs RIFF at offset 0 and WEBP at offset 8, so headers shorter than 12 bytes never
        // match.
        if (StartsWith(header, [0x52, 0x49, 0x46, 0x46])
            && header.Length >= 12
            && StartsWith(header[8..], [0x57, 0x45, 0x42, 0x50]))
        {
            return "image/webp";
        }

        // SVG is checked last because it is text and may carry a byte order mark or leading
        // whitespace before the markup.
        if (LooksLikeSvg(header))
        {
            return "image/svg+xml";
        }

        // Unrecognized payloads fall back to PNG.
        return "image/png";
    }

    /// <summary>
    /// A header shorter than the prefix never matches, so an empty span falls through every check
    /// to PNG.
    /// </summary>
    private static bool StartsWith(ReadOnlySpan<byte> value, ReadOnlySpan<byte> prefix) =>
        value.Length >= prefix.Length && value[..prefix.Length].SequenceEqual(prefix);

    private static bool LooksLikeSvg(ReadOnlySpan<byte> header)
    {
        // Skip a UTF-8 byte order mark.
        ReadOnlySpan<byte> utf8Bom = [0xEF, 0xBB, 0xBF];
        if (StartsWith(header, utf8Bom))
        {
            header = header[utf8Bom.Length..];
        }

        var offset = 0;
        // Only space, tab, CR and LF are skipped; other whitespace or a comment before the markup
        // stops the match.
        while (offset < header.Length && header[offset] is (byte)' ' or (byte)'\t' or (byte)'\r' or (byte)'\n')
        {
            offset++;
        }

        var content = header[offset..];
        // Any XML prolog counts as SVG, even without an svg element following.
        return StartsWithAscii(content, "<?xml") || StartsWithAscii(content, "<svg");
    }

    private static bool StartsWithAscii(ReadOnlySpan<byte> value, string ascii)
    {
        if (value.Length < ascii.Length)
        {
            return false;
        }

        for (var i = 0; i < ascii.Length; i++)
        {
            var b = value[i];
            // Only ASCII A-Z is folded to lower case, so the match is case-insensitive for these
            // ASCII tags.
            var lower = b is >= (byte)'A' and <= (byte)'Z' ? (byte)(b + 32) : b;
            if (lower != (byte)char.ToLowerInvariant(ascii[i]))
            {
                return false;
            }
        }

        return true;
    }
}
