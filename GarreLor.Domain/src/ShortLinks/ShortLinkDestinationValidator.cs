/*
 * Accepts a short link's destination only if it is a site-relative path or an absolute URI whose
 * host is in the allowed list, returning the trimmed input and otherwise null; blank input, an
 * unparsable URI and any other host all yield null.
 */
namespace GarreLor.Domain.ShortLinks;

public static class ShortLinkDestinationValidator
{
    public static readonly IReadOnlyCollection<string> AllowedHosts =
        [
            "alletor.at",
            "garrelor.app",
            "garrelor.at",
            "garrelor.ch",
            "garrelor.com",
            "garrelor.de",
            "garrelor.net",
            "www.alletor.at",
            "www.garrelor.app",
            "www.garrelor.at",
            "www.garrelor.ch",
            "www.garrelor.com",
            "www.garrelor.de",
            "www.garrelor.net"
        ];

    /// <summary>
    /// The host comparison ignores case, so "GarreLor.com" matches; the port and scheme are not
    /// checked.
    /// </summary>
    public static bool IsGarreLorDestination(Uri uri) =>
        AllowedHosts.Contains(uri.Host, StringComparer.OrdinalIgnoreCase);

    public static string? TryResolveSafeDestination(string? candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return null;
        }

        var normalized = candidate.Trim();

        if (normalized.StartsWith('/'))
        {
            return IsSiteRelativePath(normalized)
                ? normalized
                : null;
        }

        if (!Uri.TryCreate(normalized, UriKind.Absolute, out var uri))
        {
            return null;
        }

        // The trimmed candidate string is returned, not the parsed Uri's own formatting of it.
        return IsGarreLorDestination(uri) ? normalized : null;
    }

    private static bool IsSiteRelativePath(string path)
    {
        if (path.Any(char.IsControl))
        {
            return false;
        }

        // A lone "/" passes, while "//x" or "/\x" fail because the second character is a slash or
        // backslash.
        return path.Length == 1 || (path[1] != '/' && path[1] != '\\');
    }
}
