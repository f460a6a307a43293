using System.Text.RegularExpressions;

namespace GarreLor.Shared.Media;

/// <summary>
/// Resolves a stored cover URL to a servable local cover path, or to the generic fallback cover
/// when the value is missing or not an allow-listed cover.
/// </summary>
public static class CoverUrlResolver
{
    /// <summary>Path prefix of the proxied (allow-listed) local cover route.</summary>
    public const string CoverProxyPrefix = "/media/covers/";

    /// <summary>Blob name of the generic fallback cover.</summary>
    public const string GenericFallbackCoverBlob = "catcover-generic-1.png";

    /// <summary>
    /// Local fallback URL of the generic cover.
    /// </summary>
    public const string FallbackPath = "/media/covers/catcover-generic-1.png";

    /// <summary>
    /// Servable cover blob name: ASCII letters, digits and hyphens with a .png extension.
    /// </summary>
    public static readonly Regex ServableBlobPattern = new(
        @"^[A-Za-z0-9-]+\.png$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static bool IsServableBlob(string blob) => ServableBlobPattern.IsMatch(blob);

    /// <summary>
    /// Resolves a cover URL to a host-relative cover path. An absolute URL is accepted only when its
    /// path is an allow-listed cover; everything else that is not servable returns the fallback.
    /// </summary>
    public static string ResolveRelative(string? coverUrl)
    {
        if (string.IsNullOrWhiteSpace(coverUrl))
            return FallbackPath;

        var trimmed = coverUrl.Trim();

        // An absolute URL only yields its path when that path is an allow-listed cover.
        if (IsAbsolute(trimmed))
        {
            // The host is ignored: any absolute http(s) URL whose path is an allow-listed cover is
            // reduced to the local path, and everything else falls back.
            if (Uri.TryCreate(trimmed, UriKind.Absolute, out var absoluteUri)
                && absoluteUri.AbsolutePath.StartsWith(CoverProxyPrefix, StringComparison.Ordinal))
            {
                var blob = absoluteUri.AbsolutePath[CoverProxyPrefix.Length..];
                if (IsServableBlob(blob))
                    return CoverProxyPrefix + blob;
            }

            return FallbackPath;
        }

        // Protocol-relative "//host/..." must be rejected before the rooted-path check, or it
        // would be treated as a local path.
        if (trimmed.StartsWith("//", StringComparison.Ordinal))
            return FallbackPath;

        // Rooted local path: only a non-empty proxied allow-listed cover segment is serveable.
        if (trimmed.StartsWith('/'))
        {
            // Ordinal, case-sensitive prefix, and the blob pattern rejects nested paths, "..",
            // queries and an empty segment.
            if (trimmed.StartsWith(CoverProxyPrefix, StringComparison.Ordinal)
                && IsServableBlob(trimmed[CoverProxyPrefix.Length..]))
            {
                return trimmed;
            }

            return FallbackPath;
        }

        // Bare segment: routed to the cover proxy only when it is a servable blob name.
        return IsServableBlob(trimmed) ? CoverProxyPrefix + trimmed : FallbackPath;
    }

    /// <summary>
    /// Resolves the cover URL against <paramref name="baseUrl"/>: the relative result of
    /// <see cref="ResolveRelative"/> is prefixed with the base URL.
    /// </summary>
    public static string ResolveAbsolute(string? coverUrl, string? baseUrl)
    {
        var normalizedBase = (baseUrl ?? string.Empty).TrimEnd('/');
        var path = ResolveRelative(coverUrl);
        // ResolveRelative never returns an absolute value, so the prefix is always applied.
        if (!IsAbsolute(path))
            return normalizedBase + path;

        return path;
    }

    private static bool IsAbsolute(string value) =>
        value.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
        || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
}
