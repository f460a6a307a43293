using System.Net;
using System.Text.RegularExpressions;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Converts a failed edit's sanitized chapter HTML into plain text the editor can
/// put back in front of the creator.
/// </summary>
public static partial class UnappliedChapterEditText
{
    /// <summary>
    /// Converts sanitized block-HTML into text lines: block ends and line breaks
    /// become newlines, remaining tags are dropped, entities are decoded and runs of
    /// blank lines are collapsed.
    /// </summary>
    public static string ToPlainText(string? html)
    {
        if (string.IsNullOrWhiteSpace(html))
        {
            return string.Empty;
        }

        // Line breaks are inserted before the tags are stripped. Done the other way round,
        // paragraphs would run together. For example, "<p>a</p><p>b</p>" becomes "a\nb".
        var lined = BlockEnd().Replace(html, "\n");
        // Entities are decoded only after the tags are removed, so a decoded "&lt;b&gt;" is kept
        // as the literal text "<b>" rather than stripped.
        var text = WebUtility.HtmlDecode(AnyTag().Replace(lined, string.Empty))
            .Replace('\u00A0', ' ');
        // Three or more newlines become exactly two, so at most one blank line remains between
        // blocks.
        return ExtraBlankLines().Replace(text, "\n\n").Trim();
    }

    [GeneratedRegex("<br\\s*/?>|</(p|div|h[1-6]|li|blockquote)\\s*>",
        RegexOptions.IgnoreCase)]
    private static partial Regex BlockEnd();

    /// <summary>
    /// Matches up to the first '&gt;' character. Any tag left after BlockEnd is removed outright.
    /// </summary>
    [GeneratedRegex("<[^>]*>")]
    private static partial Regex AnyTag();

    [GeneratedRegex("\\n{3,}")]
    private static partial Regex ExtraBlankLines();
}
