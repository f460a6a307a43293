using System.Text.RegularExpressions;

namespace GarreLor.Shared.Speech;

/// <summary>
/// Maps Azure voice names that are known to fail on the current voice inventory to
/// verified near-matches. Unknown voices remain untouched.
/// </summary>
public static partial class AzureVoiceSubstitutions
{
    /// <summary>The region whose voice inventory was used to verify every replacement target below.</summary>
    public const string VerifiedRegion = "francecentral";

    /// <summary>
    /// Retired/blocked name → verified replacement. OrdinalIgnoreCase for defensive matching;
    /// persisted assignments may use a different casing of the same bogus name.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Map { get; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // Flash variants map to their non-Flash equivalents; Ash maps to Echo.
            ["en-US-Jimmie:DragonHDFlashLatestNeural"] = "en-US-Jimmie:DragonHDLatestNeural",
            ["en-US-Tiana:DragonHDFlashLatestNeural"]  = "en-US-Tiana:DragonHDLatestNeural",
            ["en-US-Tyler:DragonHDFlashLatestNeural"]  = "en-US-Tyler:DragonHDLatestNeural",
            ["en-US-AshTurboMultilingualNeural"]       = "en-US-EchoTurboMultilingualNeural",
        };

    /// <summary>True iff <paramref name="voice"/> is in the retired map (case-insensitive). Null/empty → false.</summary>
    public static bool IsRetired(string? voice)
        => !string.IsNullOrWhiteSpace(voice) && Map.ContainsKey(voice.Trim());

    /// <summary>Single-voice helper: returns the verified replacement for a retired name (OrdinalIgnoreCase
    /// key match, trimmed), else the original string UNCHANGED. Null/empty input → returned unchanged.</summary>
    public static string? Resolve(string? voice)
        => string.IsNullOrWhiteSpace(voice) ? voice
           : Map.TryGetValue(voice.Trim(), out string? mapped) ? mapped
           : voice;

    /// <summary>
    /// Rewrites every `&lt;voice name="…"&gt;` attribute through <see cref="Map"/>. Returns the (possibly
    /// unchanged) SSML and an applied-list of (originalName, replacement) pairs — empty when nothing changed,
    /// in which case the original SSML is returned.
    /// </summary>
    public static string ApplyToSsml(string ssml, out IReadOnlyList<(string From, string To)> applied)
    {
        List<(string From, string To)> made = [];
        if (string.IsNullOrEmpty(ssml)) { applied = made; return ssml; }

        string newSsml = VoiceNameAttribute().Replace(ssml, m =>
        {
            string name = m.Groups["name"].Value;
            // Lookup trims the captured name, but the original untrimmed name is what gets
            // reported in the applied list.
            if (!Map.TryGetValue(name.Trim(), out string? repl)) return m.Value; // not retired → unchanged
            // Each retired name is reported once even if it occurs in several voice elements or in
            // different casings.
            if (!made.Exists(p => string.Equals(p.From, name, StringComparison.OrdinalIgnoreCase)))
                made.Add((name, repl));
            // Rebuilding from head, replacement and quote keeps every other attribute and the
            // original quote character as they were.
            return m.Groups["head"].Value + repl + m.Groups["quote"].Value;      // swap the name only
        });
        applied = made;
        // Returning the input instance when nothing was replaced lets callers compare by reference
        // to detect no change.
        return made.Count == 0 ? ssml : newSsml;
    }

    /// <summary>`&lt;voice … name="X" …&gt;` attribute. Groups: head = "&lt;voice …name=&quot;" (incl. quote),
    /// name = X, quote = the attribute quote character. Captures only name=, never
    /// xml:lang=. The element name itself is NOT a match target — only the name="…" attribute is.</summary>
    [GeneratedRegex(@"(?<head><voice\b[^>]*?\bname\s*=\s*(?<quote>[""']))(?<name>[^""']*)\k<quote>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex VoiceNameAttribute();
}
