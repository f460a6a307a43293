using System.Text.RegularExpressions;

namespace GarreLor.Shared.Content;

/// <summary>
/// How a story's <c>Content</c> stores a named scene break. The <b>interchange
/// format is plain text</b>: a line that is exactly <c>***</c>.
/// </summary>
/// <remarks>
/// <para>The <c>&lt;hr&gt;</c> tag is <b>legacy</b>. It is still recognized as a
/// scene break, and <see cref="ReplaceTagsWithMarkerBlock"/> converts it to the
/// marker wherever plain-text readability is wanted.</para>
/// <para>So this type is the single place that decides what counts as a scene
/// break, so the forms are not scattered as literal strings.</para>
/// </remarks>
public static class SceneBreak
{
    /// <summary>The plain-text scene-break marker, on its own line.</summary>
    public const string Marker = "***";

    /// <summary>The legacy scene-break tag recognized by import normalization and rendering.</summary>
    public const string Tag = "<hr>";

    /// <summary>
    /// The block a legacy <c>&lt;hr&gt;</c> is normalized to: blank line, marker,
    /// blank line, so the marker sits on its own line and a following paragraph is
    /// not merged into it.
    /// </summary>
    public const string MarkerBlock = "\n\n" + Marker + "\n\n";

    /// <summary>Case-insensitive, self-closing or not, attributes tolerated: <c>&lt;hr&gt;</c>, <c>&lt;HR/&gt;</c>, <c>&lt;hr /&gt;</c>.</summary>
    public static readonly Regex TagPattern =
        new(@"<hr(?:\s[^>]*)?/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>The structure rule: a line that is nothing but the marker.</summary>
    public static readonly Regex MarkerLinePattern =
        new(@"^[ \t]*\*\*\*[ \t]*$", RegexOptions.Multiline | RegexOptions.Compiled);

    /// <summary>The marker plus whatever newlines surround it, which the replacement absorbs.</summary>
    public static readonly Regex MarkerWithSurroundingNewlines =
        new(@"(?:\r?\n)*(?<![^\r\n])[ \t]*\*\*\*[ \t]*(?![^\r\n])(?:\r?\n)*", RegexOptions.Compiled);

    /// <summary>
    /// True when <paramref name="line"/> is a marker line: nothing but the
    /// marker (trimmed of spaces and tabs).
    /// </summary>
    public static bool IsMarkerLine(ReadOnlySpan<char> line)
    {
        // Only spaces and tabs are trimmed, so an indented "***" counts as a marker line, but
        // "****" or "*** x" does not.
        return line.Trim(" \t".AsSpan()).SequenceEqual(Marker.AsSpan());
    }

    /// <summary>True when a token is exactly the scene-break marker.</summary>
    public static bool IsMarkerToken(string token)
    {
        // Ordinal and untrimmed: " ***" is not a token here, unlike in IsMarkerLine.
        return string.Equals(token, Marker, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Converts legacy <c>&lt;hr&gt;</c> markup to a newline-marker-newline block
    /// so the content is readable as plain text. Plain-text content passed
    /// through unchanged is a no-op.
    /// </summary>
    public static string ReplaceTagsWithMarkerBlock(string html)
    {
        // Every tag match becomes a blank-line, marker, blank-line block, so two adjacent tags
        // give two markers. Text with no tag comes back with the same content. A null argument
        // throws, as Regex.Replace does.
        return TagPattern.Replace(html, MarkerBlock);
    }

    /// <summary>True when the content still carries a legacy <c>&lt;hr&gt;</c>.</summary>
    /// <remarks>
    /// A cheap substring check guards the regex.
    /// </remarks>
    public static bool ContainsTag(string html)
    {
        // The "<hr" substring test only rejects early. A hit such as "<hrx>" still has to pass
        // TagPattern, which needs whitespace, "/" or ">" right after "hr".
        return !string.IsNullOrEmpty(html)
            && html.IndexOf("<hr", System.StringComparison.OrdinalIgnoreCase) >= 0
            && TagPattern.IsMatch(html);
    }
}
