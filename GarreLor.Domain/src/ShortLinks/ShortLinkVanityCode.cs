/*
 * Checks that a vanity code is 3 to 32 ASCII letters, digits or hyphens; null or empty fails.
 */
using System.Text.RegularExpressions;

namespace GarreLor.Domain.ShortLinks;

public static class ShortLinkVanityCode
{
    private static readonly Regex s_pattern = new("^[A-Za-z0-9-]{3,32}$", RegexOptions.Compiled);

    public static bool IsValid(string code)
        => !string.IsNullOrEmpty(code) && s_pattern.IsMatch(code);
}
