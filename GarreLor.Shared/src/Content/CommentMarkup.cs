using System.Net;
using System.Text.RegularExpressions;

namespace GarreLor.Shared.Content;

/// <summary>
/// Renders comment text with a small set of readable markup. Deliberately narrower than
/// <see cref="TextMarkup"/>: comments are ordinary user input, not author content, so
/// <c>{quote}</c> and <c>[link](…)</c> are not supported — only **bold**, ++underline++, and *italic*
/// (the hotkey-inserted set). HTML is always encoded first, so comment text can never inject markup.
/// </summary>
public static class CommentMarkup
{
    // Order matters: ***bold italic*** must be consumed before **bold** and *italic* so its asterisks
    // aren't misread as nested half-markup. Singleline is on, so a span may cross a newline.
    private static readonly Regex s_boldItalic = new(@"\*\*\*([^*](?:.*?[^*])??)\*\*\*", RegexOptions.Compiled | RegexOptions.Singleline);
    /// <summary>
    /// The lazy body and the non-asterisk bounds keep a match from spanning two bold spans or
    /// eating a third asterisk. A body of a single character is also allowed, for example **a**.
    /// </summary>
    private static readonly Regex s_bold = new(@"\*\*([^*](?:.*?[^*])??)\*\*", RegexOptions.Compiled | RegexOptions.Singleline);
    private static readonly Regex s_underline = new(@"\+\+([^+](?:.*?[^+])??)\+\+", RegexOptions.Compiled | RegexOptions.Singleline);
    /// <summary>
    /// Italic runs last, so it only sees single asterisks left over by the passes above. The body
    /// cannot contain an asterisk.
    /// </summary>
    private static readonly Regex s_italic = new(@"\*([^\*]+)\*", RegexOptions.Compiled | RegexOptions.Singleline);

    /// <summary>HTML-encodes <paramref name="text"/> and converts the supported markup into
    /// <c>&lt;strong&gt;</c>/<c>&lt;u&gt;</c>/<c>&lt;em&gt;</c> tags. Apply via MarkupString.</summary>
    public static string Render(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        // Encoding first means the tags added below are the only markup in the output. The regexes
        // only ever see encoded text, which contains no asterisks or plus signs from entities.
        var html = WebUtility.HtmlEncode(text);
        html = s_boldItalic.Replace(html, "<strong><em>$1</em></strong>");
        html = s_bold.Replace(html, "<strong>$1</strong>");
        html = s_underline.Replace(html, "<u>$1</u>");
        html = s_italic.Replace(html, "<em>$1</em>");
        return html;
    }
}
