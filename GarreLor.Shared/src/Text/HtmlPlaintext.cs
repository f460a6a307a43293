using System.Text.RegularExpressions;
using GarreLor.Shared.Content;

namespace GarreLor.Shared.Text;

/// <summary>
/// Minimal HTML → plaintext, for indexing only. It strips tags and collapses
/// whitespace; it is not a sanitizer and its output is not display-safe.
/// </summary>
public static class HtmlPlaintext
{
    /// <summary>
    /// Matches any angle-bracket run, so a stray "&lt;" before a "&gt;" also drops the text
    /// between.
    /// </summary>
    static readonly Regex s_htmlTag = new(@"<[^>]+>", RegexOptions.Compiled);
    /// <summary>
    /// Newline is excluded so line breaks survive collapsing.
    /// </summary>
    static readonly Regex s_whitespace = new(@"[ \t\r\f\v]+", RegexOptions.Compiled);

    public static string Strip(string html)
    {
        // Null and empty both give an empty string.
        if (string.IsNullOrEmpty(html))
            return string.Empty;

        // Swap each scene-break tag for a marker block before the tag regex runs,
        // so the break survives tag stripping.
        var hasBreakTag = SceneBreak.ContainsTag(html);
        // Without a break tag the marker pass is skipped, so ordinary text containing *** is left
        // as it is.
        var substituted = hasBreakTag ? SceneBreak.ReplaceTagsWithMarkerBlock(html) : html;

        // Tags become a space, not nothing, so words from adjacent elements stay apart.
        var text = s_htmlTag.Replace(substituted, " ");
        // collapse runs of spaces/tabs but keep newlines so paragraph boundaries survive
        var collapsed = s_whitespace.Replace(text, " ");
        // Trimming each line removes the spaces left where tags stood at line edges.
        var lines = collapsed.Split('\n').Select(l => l.Trim());
        var result = string.Join("\n", lines);

        // Turn the marker block back into a standalone `***` paragraph.
        if (hasBreakTag)
        {
            // Normalizes a break to exactly one blank line on each side.
            result = SceneBreak.MarkerWithSurroundingNewlines.Replace(result, "\n\n***\n\n");
        }

        // Removes the newlines a break at the very start or end would leave.
        return result.Trim();
    }
}
