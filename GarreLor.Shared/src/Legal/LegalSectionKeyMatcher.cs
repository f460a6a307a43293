namespace GarreLor.Shared.Legal;

/// <summary>
/// Pure heading-match logic for legal documents. No persistence or HTTP knowledge;
/// <c>\r\n</c> line endings are normalised to <c>\n</c> on entry.
/// </summary>
public static class LegalSectionKeyMatcher
{
    /// <summary>
    /// Matches <paramref name="sectionKey"/> against every trimmed line of
    /// <paramref name="canonicalBody"/>.
    /// </summary>
    public static MatchResult Match(string canonicalBody, string sectionKey)
    {
        // Lines are split the same way as everywhere else, so the returned index lines up with
        // SplitLines output.
        string[] lines = SplitLines(canonicalBody);
        int count = 0;
        int firstIndex = -1;
        for (int i = 0; i < lines.Length; i++)
        {
            // The key is compared against trimmed lines with an ordinal, case-sensitive equality;
            // the key itself is not trimmed, so a key with surrounding spaces never matches. Any
            // line is compared, not only headings.
            if (lines[i].Trim() == sectionKey)
            {
                // Only the first match's index is kept; later duplicates are only counted.
                if (count == 0)
                {
                    firstIndex = i;
                }

                count++;
            }
        }

        // More than one match is reported as Ambiguous rather than picking one; the index still
        // points to the first match.
        MatchStatus status = count switch
        {
            0 => MatchStatus.NotFound,
            1 => MatchStatus.Found,
            _ => MatchStatus.Ambiguous,
        };

        return new MatchResult(status, count, firstIndex);
    }

    /// <summary>
    /// Trimmed lines whose run of leading <c>#</c> is followed by end-of-line or a
    /// space (so <c>##x</c> is not a heading).
    /// </summary>
    public static bool IsHeadingLine(string trimmedLine)
    {
        // For example "## Terms" gives level 2 and a space at index 2, so it is a heading; "##x"
        // is not, and "##" alone is.
        int level = CountLeadingHashes(trimmedLine);
        // The level == Length check keeps trimmedLine[level] from reading past the end of a line
        // made only of '#'.
        return level > 0 && (level == trimmedLine.Length || trimmedLine[level] == ' ');
    }

    /// <summary>The run of leading <c>#</c> on a line, ignoring leading whitespace.</summary>
    public static int CountLeadingHashes(string line)
    {
        // Leading whitespace is skipped, so "  ### A" counts 3.
        string t = line.TrimStart();
        int n = 0;
        while (n < t.Length && t[n] == '#')
        {
            n++;
        }

        return n;
    }

    /// <summary>
    /// True when <paramref name="line"/> is a heading of level <c>1..level</c>
    /// (number of <c>#</c> is at most <paramref name="level"/>) - used as the section
    /// terminator so a <c>### ...</c> subheading inside an <c>## </c> section's span
    /// stays part of it while a sibling <c>## </c> terminates it.
    /// </summary>
    public static bool IsHeadingAtOrAboveLevel(string line, int level)
    {
        int own = CountLeadingHashes(line);
        // For level 2, "# A" and "## B" end the section while "### C" does not; a line with no
        // leading '#' never does.
        return own >= 1 && own <= level && IsHeadingLine(line.TrimStart());
    }

    /// <summary>Normalises <c>\r\n</c> to <c>\n</c> and splits on <c>\n</c> so offsets are identical everywhere.</summary>
    public static string[] SplitLines(string canonicalBody) =>
        canonicalBody.Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n');

    /// <summary>
    /// Every heading line in <paramref name="canonicalBody"/>, trimmed - the section
    /// picker's source list. Never null.
    /// </summary>
    public static IReadOnlyList<string> ListHeadings(string canonicalBody) =>
        SplitLines(canonicalBody).Select(l => l.Trim()).Where(IsHeadingLine).ToList();

    /// <summary>Match outcome of <see cref="Match"/>.</summary>
    public enum MatchStatus
    {
        /// <summary>Exactly one trimmed line equals the key.</summary>
        Found,

        /// <summary>No trimmed line equals the key.</summary>
        NotFound,

        /// <summary>Two or more trimmed lines equal the key.</summary>
        Ambiguous,
    }

    /// <summary>
    /// Result of matching a <c>SectionKey</c> against a canonical body's lines.
    /// <c>HeadingLineIndex</c> is the index into <see cref="SplitLines"/> of the first
    /// match, or -1 when nothing matched.
    /// </summary>
    public readonly record struct MatchResult(
        MatchStatus Status,
        int MatchCount,
        int HeadingLineIndex)
    {
        /// <summary>Convenience: <c>this.Status == <see cref="MatchStatus.Found"/></c>.</summary>
        public bool IsFound => Status == MatchStatus.Found;
    }
}
