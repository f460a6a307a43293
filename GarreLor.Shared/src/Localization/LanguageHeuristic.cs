/*
 * Classifies text as German, English or undetermined by counting words found in two closed
 * stop-word lists. Detect splits the text into runs of letters and checks each word against the
 * German list first, then the English one. It gives a language only when there are enough hits and
 * one language outweighs the other by the dominance ratio. The returned Reading carries the counts
 * behind that verdict. Expected maps a culture name to the language that text is meant to be in,
 * for comparison with a Reading.
 */
using System.Text.RegularExpressions;

namespace GarreLor.Shared.Localization;

/// <summary>
/// Stop-word heuristic that tells German body text from English.
/// </summary>
public static class LanguageHeuristic
{
    /// <summary>
    /// Below this many combined hits, Detect reports Undetermined whatever the ratio.
    /// </summary>
    public const int MinimumSignalWords = 12;
    public const double DominanceRatio = 1.8;

    public static Reading Detect(string text)
        => Detect(text, MinimumSignalWords, DominanceRatio);

    public static Reading Detect(string text, int minimumSignalWords, double dominanceRatio)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return new Reading(DetectedLanguage.Undetermined, GermanHits: 0, EnglishHits: 0);
        }

        var germanHits = 0;
        var englishHits = 0;

        // Lookups ignore case because both sets use OrdinalIgnoreCase. Words in neither list add
        // nothing.
        foreach (Match match in s_word.Matches(text))
        {
            var word = match.Value;

            if (s_german.Contains(word))
                germanHits++;
            else if (s_english.Contains(word))
                englishHits++;
        }

        // Example with the default thresholds: 10 German and 2 English hits make 12, which is
        // enough. Since 10 >= 2 × 1.8 = 3.6, the result is German. With 7 and 6 hits, 7 < 10.8 and
        // 6 < 12.6, so the result is Undetermined.
        if (germanHits + englishHits < minimumSignalWords)
            return new Reading(DetectedLanguage.Undetermined, germanHits, englishHits);

        if (germanHits >= englishHits * dominanceRatio)
            return new Reading(DetectedLanguage.German, germanHits, englishHits);

        if (englishHits >= germanHits * dominanceRatio)
            return new Reading(DetectedLanguage.English, germanHits, englishHits);

        return new Reading(DetectedLanguage.Undetermined, germanHits, englishHits);
    }

    /// <summary>
    /// The match is exact and case-sensitive, so any other value, such as "de-de", "en-GB" or null,
    /// throws.
    /// </summary>
    public static DetectedLanguage Expected(string culture) => culture switch
    {
        "de-DE" => DetectedLanguage.German,
        "en-US" => DetectedLanguage.English,
        _ => throw new ArgumentOutOfRangeException(
            nameof(culture),
            culture,
            "Only de-DE and en-US are modelled."),
    };

    private static readonly Regex s_word = new(@"[\p{L}äöüßÄÖÜ]+", RegexOptions.Compiled);

    // Closed word lists.
    private static readonly HashSet<string> s_german = new(StringComparer.OrdinalIgnoreCase)
    {
        "der", "die", "das", "des", "dem", "den", "ein", "eine", "einen", "einem", "einer",
        "und", "oder", "aber", "nicht", "auch", "noch", "schon", "sich", "sind", "ist", "wird", "werden", "wurde", "kann", "können", "muss", "müssen", "haben", "hatte",
        "für", "mit", "von", "vom", "zum", "zur", "bei", "beim", "nach", "über", "unter", "dass", "wenn", "weil", "durch", "gegen", "ohne",
        "welche", "welcher", "ihre", "unsere", "deine", "diese", "dieser", "dieses",
        "wir", "sie", "ihnen", "uns",
    };

    private static readonly HashSet<string> s_english = new(StringComparer.OrdinalIgnoreCase)
    {
        "the", "and", "or", "but", "not", "also", "still", "already", "itself",
        "are", "is", "will", "would", "was", "were", "can", "could", "must", "have",
        "had", "for", "with", "from", "to", "at", "by", "about", "under", "over",
        "between", "that", "when", "because", "through", "against", "without", "which",
        "their", "our", "your", "these", "this", "those", "we", "they", "them", "us", "you",
    };

    public enum DetectedLanguage
    {
        Undetermined = 0,
        German = 1,
        English = 2,
    }

    /// <summary>
    /// The detected language together with the stop-word hits it was decided on.
    /// </summary>
    public readonly record struct Reading(DetectedLanguage Language, int GermanHits, int EnglishHits)
    {
        public int SignalWords => GermanHits + EnglishHits;

        public override string ToString() => $"{Language} (de={GermanHits}, en={EnglishHits})";
    }
}
