using System.Net;
using System.Text.RegularExpressions;

namespace GarreLor.Shared.Content;

/// <summary>
/// Turns stored story content into plain text for the reader: markup is
/// decoded and stripped, legacy scene breaks become the plain-text marker,
/// long runs of newlines are clamped and non-breaking spaces are normalized.
/// </summary>
public static class ReaderContentConverter
{
    /// <summary>
    /// Any run of more than this many newlines collapses to exactly this many "\n". For example,
    /// five blank-line breaks become three newlines.
    /// </summary>
    private const int MaxConsecutiveNewlines = 3;

    private static readonly Regex s_break =
        new(@"<br\s*/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex s_blockClose =
        new(@"</(p|div|h[1-6]|li|ul|ol|blockquote|section|article|figure|table|tr)\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex s_tag =
        new(@"</?[a-zA-Z][^>]*>", RegexOptions.Compiled);

    /// <summary>
    /// Matches 4 or more newlines, each optionally preceded by \r. The replacement therefore also
    /// drops those \r characters.
    /// </summary>
    private static readonly Regex s_manyNewlines =
        new($"(\\r?\\n){{{MaxConsecutiveNewlines + 1},}}", RegexOptions.Compiled);

    private static readonly string s_clampedNewlines = new('\n', MaxConsecutiveNewlines);

    /// <summary>The converted text, whether it differs from the input, and how many spaces were normalized.</summary>
    public readonly record struct Result(string Text, bool HadMarkup, int NormalizedWhitespaceCount = 0);

    /// <summary>
    /// The order of the steps matters. Decode first, turn line and block ends into newlines,
    /// convert scene-break tags before the generic tag strip (which would otherwise delete them),
    /// then normalize the marker's surroundings, clamp newlines and trim.
    /// </summary>
    public static Result Convert(string content)
    {
        if (string.IsNullOrEmpty(content))
            return new Result(string.Empty, false, 0);

        // Fast path: with no '<' and no '&' there is nothing to decode or strip. HadMarkup stays
        // false here even when spaces were normalized.
        if (content.IndexOf('<') < 0 && content.IndexOf('&') < 0)
        {
            var (plain, plainCount) = NormalizeSpaces(content);
            return new Result(plain, false, plainCount);
        }

        // Decoding happens before stripping, so escaped markup such as "&lt;p&gt;" becomes a real
        // tag and is removed. A decoded "&nbsp;" becomes U+00A0, which NormalizeSpaces replaces at
        // the end.
        var text = WebUtility.HtmlDecode(content);
        text = s_break.Replace(text, "\n");
        // A closing block tag becomes a paragraph gap; its opening tag is simply stripped later.
        text = s_blockClose.Replace(text, "\n\n");

        var hadSceneBreak = SceneBreak.ContainsTag(text);
        if (hadSceneBreak)
            text = SceneBreak.ReplaceTagsWithMarkerBlock(text);

        // Stripping removes any tags left over, including unknown ones. Only the newlines inserted
        // above keep the layout.
        text = s_tag.Replace(text, string.Empty);

        if (hadSceneBreak)
            text = SceneBreak.MarkerWithSurroundingNewlines.Replace(text, SceneBreak.MarkerBlock);

        text = s_manyNewlines.Replace(text, s_clampedNewlines);
        // Only leading and trailing newlines are trimmed; spaces and tabs at the ends are kept.
        text = text.Trim('\r', '\n');

        var (normalized, count) = NormalizeSpaces(text);
        // HadMarkup means the output differs from the input, so a change made only to spaces also
        // sets it.
        return new Result(normalized, !string.Equals(normalized, content, StringComparison.Ordinal), count);
    }

    public static string ConvertText(string content)
    {
        return Convert(content).Text;
    }

    private static (string, int) NormalizeSpaces(string text)
    {
        return NonBreakingSpaceNormalizer.Normalize(text);
    }
}
