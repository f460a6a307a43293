using System.Text.RegularExpressions;
using GarreLor.Shared.Content;

namespace GarreLor.Shared.Text;

/// <summary>
///     Splits a paragraph or run of prose into sentences for sentence-by-sentence reading.
///     Pure and engine-free: no audio, no playback.
/// </summary>
public static class SentenceSplitter
{
    /// <summary>
    ///     Sentence terminators as boundary splits: sentence-ending punctuation or an ellipsis,
    ///     followed by whitespace and then a capital (incl. German umlauts) or an opening quote.
    /// </summary>
    private static readonly Regex s_sentenceSplit = new(
        @"(?<=[\.!\?…])\s+(?=[""„'\(\[A-ZÄÖÜ])",
        RegexOptions.Compiled);

    /// <summary>
    ///     Splits a (non-cleaned) paragraph into sentences for hit-testing. A blank input yields
    ///     an empty list; otherwise the list is never empty — the input itself is the floor.
    /// </summary>
    public static List<string> Split(string paragraph)
    {
        if (string.IsNullOrWhiteSpace(paragraph))
        {
            return [];
        }

        // A scene-break marker line ends any sentence it touches: the paragraph is first split
        // at marker lines, then each segment is split into sentences. Fast path: no marker
        // line → the whole paragraph is the single segment.
        IEnumerable<string> segments = SceneBreak.MarkerLinePattern.IsMatch(paragraph)
            ? SceneBreak.MarkerLinePattern.Split(paragraph)
            : [paragraph];

        // The sentence regex only consumes the whitespace between sentences, so no punctuation is
        // lost; trimming below removes leftover marker-line whitespace.
        IEnumerable<string> pieces = segments.SelectMany(segment => s_sentenceSplit.Split(segment));

        List<string> sentences = pieces
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .ToList();

        // Every piece was whitespace-only, so fall back to the untrimmed input; a non-blank
        // paragraph therefore always yields at least one sentence.
        return sentences.Count > 0 ? sentences : [paragraph];
    }

    /// <summary>
    ///     Splits a span of prose into sentences (via <see cref="Split" />), each carrying its
    ///     [start,end) position in <paramref name="text"/>. Sentences are in order. Positions are
    ///     recovered by searching for each sentence's leading ≤24 chars from a cursor that moves
    ///     to the end of the previous sentence. Empty text yields an empty list.
    /// </summary>
    public static IReadOnlyList<SentenceRange> SplitWithRanges(string text)
    {
        List<SentenceRange> result = [];
        if (string.IsNullOrEmpty(text))
        {
            return result;
        }

        int cursor = 0;
        foreach (string sentence in Split(text))
        {
            // Only a short prefix is searched because a sentence's internal spacing can differ
            // from the text after splitting and trimming; 24 chars is usually enough to be unique
            // from the cursor on.
            string probe = sentence.Length <= 24 ? sentence : sentence.Substring(0, 24);
            // Searching from the cursor keeps ranges in order and stops a repeated sentence from
            // matching an earlier occurrence.
            int start = text.IndexOf(probe, cursor, StringComparison.Ordinal);
            if (start < 0)
            {
                // Not found: anchor the sentence at the cursor and let its length carry the range.
                start = cursor;
            }

            // Clamped because a sentence anchored at the cursor after a failed search could
            // otherwise run past the text end.
            int end = Math.Min(text.Length, start + sentence.Length);
            result.Add(new SentenceRange(sentence, start, end));
            // The next search starts at this end, so ranges never overlap.
            cursor = end;
        }

        return result;
    }
}
