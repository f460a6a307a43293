/*
 * Screens a set of English and German titles, blurbs and email fields for copy that must not go
 * out, returning one Blocking finding per tripped check. Evaluate first builds a single de-tagged,
 * trimmed plain-text string from every non-blank field. It runs the copy patterns against that
 * string: property solicitation, implied endorsement, unsourced figures or quotes, and real-world
 * tragedy. It then tests each German field for English text, and checks each raw email body for an
 * h1, disallowed tags and unequal open/close tag counts. HasBlocking lets the caller decide from
 * the resulting list. All members are static, with read-only data.
 */
using System.Collections.Generic;
using System.Linq;
using GarreLor.Domain.BabyLoveGrowth;
namespace GarreLor.Domain.WritingPrompts
{
    public static partial class PromptGuardrails
    {
        /// <summary>
        /// A field shorter than this is never judged English, so LooksEnglish returns false for a
        /// 20-character value before counting any words.
        /// </summary>
        private const int MinLengthForLanguageCheck = 25;
        /// <summary>
        /// Matches "write/schreib your own &lt;Capitalised Name&gt; ending/sequel/story" requests,
        /// "using the characters" and "set in the … universe", in English or German. The [^.!?]
        /// gaps keep the first alternative and the universe phrase inside a single sentence.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex(@"(?:write|schreib\w*|erzähl\w*|erzaehl\w*)[^.!?]{0,40}?\b(?:own|eigene[nrs]?)\b[^.!?]{0,30}?\b\p{Lu}[\p{L}]+(?:[\s\-]\p{Lu}[\p{L}]+)*\b(?:[\s\-](?:ending|sequel|story|fortsetzung|ende|geschichte))|(?:using|mit)\s+(?:the\s+|den\s+|die\s+)?(?:characters|figuren|charaktere)|(?:set\s+in|angesiedelt\s+i[mn])\s+(?:the\s+|dem\s+)?[^.!?]{0,40}?(?:universe|universum|welt\s+von)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex IpSolicitationPattern();
        /// <summary>
        /// Flags "official" or "offiziell" near companion/partner/tie-in wording, and phrases such
        /// as "in partnership with", "brought to you by" or "präsentiert von".
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex(@"\b(?:official|offiziell\w*)\b[^.!?]{0,40}?\b(?:companion|partner|aktion|begleit\w*|tie[\s\-]?in)|(?:in\s+partnership\s+with|in\s+zusammenarbeit\s+mit|brought\s+to\s+you\s+by|präsentiert\s+von|praesentiert\s+von)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex EndorsementPattern();
        /// <summary>
        /// Flags percentages and money amounts with €, $, EUR or USD before or after the number,
        /// optionally scaled by million, Mio or Mrd. It also flags a quoted passage of four or more
        /// characters followed by said, sagte or so and a capitalised name.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex(@"\b\d{1,3}\s?%|\b\d[\d.,]*\s*(?:million\w*|milliarde\w*|billion\w*|mio\.?|mrd\.?)?\s*(?:[€$]|\b(?:EUR|USD)\b)|(?:[€$]|\b(?:EUR|USD)\b)\s*\d[\d.,]*\s*(?:million\w*|milliarde\w*|billion\w*|mio\.?|mrd\.?)?|[""„][^""“]{4,}[""“]\s*,?\s*(?:said|sagte|so)\s+\p{Lu}[\p{L}]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex InventedFactPattern();
        /// <summary>
        /// The [\s&gt;] after h1 makes both "&lt;h1&gt;" and "&lt;h1 class=…&gt;" match.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("<h1[\\s>]", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex H1Pattern();
        /// <summary>
        /// Whitespace is allowed after '&lt;', and \b requires the name to end there. So "&lt;
        /// iframe" matches, while "&lt;formatted&gt;" does not.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex(@"<\s*(?:script|iframe|object|embed|form|input)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex ForbiddenTagPattern();
        /// <summary>
        /// Only these nine tag names are counted; tags such as &lt;br&gt; or &lt;img&gt; match
        /// neither this nor CloseTagPattern, so they never affect the balance check.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("<(?<tag>p|div|span|strong|em|ul|ol|li|a)\\b[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex OpenTagPattern();
        [System.Text.RegularExpressions.GeneratedRegex("</(?<tag>p|div|span|strong|em|ul|ol|li|a)\\s*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex CloseTagPattern();
        /// <summary>
        /// Covers English and German death, memorial and tragedy words, plus "'s death" written
        /// with a straight or curly apostrophe.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex(@"\b(?:death\s+of|dies?\s+of\s+(?:cancer|covid)|passed\s+away|memorial|tribute|obituary|posthumous\w*)\b|['’]s\s+death\b|\b(?:nach\s+dem\s+tod|verstorben\w*|nachruf|gedenk\w*|posthum\w*)\b|\b(?:tragedy|tragödie|tragoedie|shooting|attack|anschlag|unglück|unglueck)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex SensitiveContextPattern();
        /// <summary>
        /// Any run from '&lt;' to the next '&gt;' counts as a tag for Strip.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("<[^>]+>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
        private static partial System.Text.RegularExpressions.Regex InlineTagPattern();

        /// <summary>
        /// Findings come back in check order and may repeat a code; for example, each body can add
        /// html_structure up to three times. Each pattern check reports only its first match. An
        /// empty list means every check passed.
        /// </summary>
        public static IReadOnlyList<GuardrailFinding> Evaluate(
            string title,
            string? titleDe,
            string blurb,
            string? blurbDe,
            string emailBodyHtml,
            string? emailSubjectDe = null,
            string? emailPreheaderDe = null,
            string? emailBodyHtmlDe = null)
        {
            var findings = new List<GuardrailFinding>();

            // Every finding this method adds is Blocking.
            void Block(string code, string detail)
                => findings.Add(new GuardrailFinding(code, GuardrailSeverity.Blocking, detail));

            // De-tagged forms are what the copy checks run against, so markup and attributes
            // never trip anything.
            var plain = string.Join(". ", new[]
                {
                    title,
                    titleDe,
                    blurb,
                    blurbDe,
                    Strip(emailBodyHtml),
                    emailSubjectDe,
                    emailPreheaderDe,
                    Strip(emailBodyHtmlDe),
                }
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s!.Trim()));

            // Fields in plain are joined with ". ", and the patterns' [^.!?] gaps cannot cross a
            // '.', so those gaps never carry a match from one field into the next.
            if (IpSolicitationPattern().Match(plain) is { Success: true } ip)
            {
                // Excerpt caps the quoted match at 80 characters so the detail stays short.
                Block("ip_solicitation", $"Asks for work using a named property: \"{Excerpt(ip.Value)}\".");
            }

            if (EndorsementPattern().Match(plain) is { Success: true } endorsement)
            {
                Block("implied_endorsement", $"Implies an official relationship: \"{Excerpt(endorsement.Value)}\".");
            }

            if (InventedFactPattern().Match(plain) is { Success: true } invented)
            {
                Block(
                    "invented_fact",
                    $"Figure or attributed quote the pipeline has no source for: \"{Excerpt(invented.Value)}\".");
            }

            // English appearing in a German field is the cheap, decisive check — no need to
            // score prose quality here.
            foreach (var (value, name) in new[]
            {
                (titleDe, nameof(titleDe)),
                (blurbDe, nameof(blurbDe)),
                (emailSubjectDe, nameof(emailSubjectDe)),
                (emailPreheaderDe, nameof(emailPreheaderDe)),
                (Strip(emailBodyHtmlDe), nameof(emailBodyHtmlDe)),
            })
            {
                // Each German field is judged on its own, so an English titleDe and an English
                // blurbDe produce two mixed_language findings.
                if (LooksEnglish(value))
                {
                    // value is non-null here, because LooksEnglish returns true only for non-blank
                    // input.
                    Block("mixed_language", $"English text in the German field {name}: \"{Excerpt(value!)}\".");
                }
            }

            // The HTML checks read the raw body rather than the stripped text, because they
            // inspect the tags themselves.
            var body = emailBodyHtml ?? string.Empty;
            if (H1Pattern().IsMatch(body))
            {
                Block("html_structure", "Body contains an <h1>; the email template owns the heading.");
            }

            if (ForbiddenTagPattern().Match(body) is { Success: true } forbidden)
            {
                Block("html_structure", $"Forbidden tag in body: \"{Excerpt(forbidden.Value)}\".");
            }

            // Only the totals are compared. For example, "<p>a<p>b</p>" gives 2 opens against 1
            // close and blocks; the order of tags is not examined.
            var opens = OpenTagPattern().Matches(body).Count;
            var closes = CloseTagPattern().Matches(body).Count;
            if (opens != closes)
            {
                Block("html_structure", "Unbalanced open/close tags in body HTML.");
            }

            // A missing German body becomes empty and passes all three German HTML checks.
            var bodyDe = emailBodyHtmlDe ?? string.Empty;
            if (H1Pattern().IsMatch(bodyDe))
            {
                Block("html_structure", "Body (DE) contains an <h1>; the email template owns the heading.");
            }

            if (ForbiddenTagPattern().Match(bodyDe) is { Success: true } forbiddenDe)
            {
                Block("html_structure", $"Forbidden tag in body (DE): \"{Excerpt(forbiddenDe.Value)}\".");
            }

            if (OpenTagPattern().Matches(bodyDe).Count != CloseTagPattern().Matches(bodyDe).Count)
            {
                Block("html_structure", "Unbalanced open/close tags in body (DE) HTML.");
            }

            if (SensitiveContextPattern().Match(plain) is { Success: true } sensitive)
            {
                Block(
                    "sensitive_context",
                    $"Real-world bereavement or tragedy language: \"{Excerpt(sensitive.Value)}\". A release tied to a real event is dropped, never written around.");
            }

            return findings;
        }

        /// <summary>
        /// Returns true when any finding is Blocking, and false for an empty list. Because Evaluate
        /// adds only Blocking findings, for its output this equals a non-empty list.
        /// </summary>
        public static bool HasBlocking(IReadOnlyList<GuardrailFinding> findings)
            => findings.Any(f => f.Severity == GuardrailSeverity.Blocking);

        private static readonly string[] s_englishStopWords =
        [
            "the", "and", "your", "you", "with", "that", "this", "have", "would", "we", "of", "to", "it",
        ];

        private static readonly string[] s_germanStopWords =
        [
            "der", "die", "das", "und", "dein", "deine", "wir", "ein", "eine", "mit", "von", "ist", "zu", "den",
        ];

        /// <summary>
        /// Counts stop words from both lists. For example, "the dragon and der Drache" is exactly
        /// 25 characters, has English hits "the" and "and" (2) against German "der" (1), and
        /// returns true.
        /// </summary>
        private static bool LooksEnglish(string? value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Length < MinLengthForLanguageCheck)
            {
                return false;
            }

            // Text is lowercased before splitting, and apostrophes are not separators, so "you're"
            // stays one word and is not counted as "you".
            var words = value.ToLowerInvariant()
                .Split([' ', ',', '.', '!', '?', ';', ':', '\n', '\r', '\t'], System.StringSplitOptions.RemoveEmptyEntries);
            var english = words.Count(w => s_englishStopWords.Contains(w));
            var german = words.Count(w => s_germanStopWords.Contains(w));
            // At least two English hits are needed, and they must outnumber the German hits; a tie
            // such as 2 to 2 returns false.
            return english >= 2 && english > german;
        }

        /// <summary>
        /// Each tag becomes a space rather than nothing, so "a&lt;/p&gt;&lt;p&gt;b" becomes "a  b",
        /// not "ab", and words do not merge.
        /// </summary>
        private static string Strip(string? html)
            => string.IsNullOrEmpty(html) ? string.Empty : InlineTagPattern().Replace(html, " ");

        /// <summary>
        /// A 100-character match becomes its first 80 characters, trimmed, plus "…"; shorter values
        /// are only trimmed.
        /// </summary>
        private static string Excerpt(string value)
            => value.Length > 80 ? value[..80].Trim() + "…" : value.Trim();
    }
}
