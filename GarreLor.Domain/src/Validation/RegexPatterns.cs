using System.Text.RegularExpressions;

namespace GarreLor.Domain.Validation;

/// <summary>
/// Source-generated regex patterns shared across sanitization and validation layers.
/// </summary>
public static partial class RegexPatterns
{
    /// <summary>
    /// Detects numeric financial/investor claims and attributed quotes in model output.
    /// Matches: percentages, currency amounts ($, €, EUR, USD) optionally with million/billion words,
    /// and quoted speech followed by "said" / "sagte" / "so" and a name.
    /// </summary>
    [GeneratedRegex(
        @"\b\d{1,3}\s?%|\b\d[\d.,]*\s*(?:million\w*|milliarde\w*|billion\w*|mio\.?|mrd\.?)?\s*(?:[€$]|\b(?:EUR|USD)\b)|(?:[€$]|\b(?:EUR|USD)\b)\s*\d[\d.,]*\s*(?:million\w*|milliarde\w*|billion\w*|mio\.?|mrd\.?)?|[""„][^""“]{4,}[""“]\s*,?\s*(?:said|sagte|so)\s+\p{Lu}[\p{L}]+",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex FinancialClaims();

    /// <summary>
    /// Detects raw HTML tags that can inject active content. Rejects these.
    /// </summary>
    [GeneratedRegex(@"<\s*(?:script|iframe|object|embed|form|input)\b",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex RawHtmlTags();
}
