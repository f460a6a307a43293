using System.Text.RegularExpressions;
using GarreLor.Shared.Content;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Maps each annotation paragraph's position inside the rendered
/// chapter, so the paginated reader can say which paragraphs a given page
/// contains and open the right Notes panel on page change.
///
/// Built from the <c>AnnotatedHtml</c> wire shape: every paragraph carries a
/// stable <c>data-pid="para_..."</c>. Built by converting the whole chapter
/// once (plus each paragraph's own inner text), locating each paragraph's
/// text within the chapter sequentially, and recording its <c>[start,end)</c>
/// character range.
///
/// Limitation: paragraphs whose inner text resolves to zero converted text
/// characters — images, link text excluded by the converter, or pure markup
/// with no prose — have no range, and
/// <see cref="ParagraphIdsIntersecting"/> won't report them.
/// </summary>
public sealed class ParagraphPageMapper
{
    /// <summary>
    /// Ids must be exactly "para_" plus 16 hex digits; other data-pid values are ignored. The lazy
    /// inner group stops at the first "&lt;/p&gt;", so nested markup that contains "&lt;/p&gt;"
    /// cuts a paragraph short.
    /// </summary>
    private static readonly Regex ParagraphRegex = new(
            "<p[^>]*\\bdata-pid=\"(?<id>para_[a-f0-9]{16})\"[^>]*>(?<inner>.*?)</p>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private readonly List<ParagraphRange> _ranges;

    private ParagraphPageMapper(List<ParagraphRange> ranges)
    {
        _ranges = ranges;
    }

    public IReadOnlyList<ParagraphRange> Ranges => _ranges;
    public bool HasAnnotations => _ranges.Count > 0;

    /// <summary>
    /// Parses annotated HTML into paragraph ranges. Empty/null input yields
    /// an empty mapper (no annotations).
    /// </summary>
    public static ParagraphPageMapper Build(string? annotatedHtml)
    {
        var chapterText = ReaderContentConverter.ConvertText(annotatedHtml);
        var ranges = new List<ParagraphRange>();
        // Search start for the next paragraph; it only moves forward, so repeated text maps to
        // successive occurrences in document order.
        var cursor = 0;

        if (!string.IsNullOrEmpty(annotatedHtml))
        {
            foreach (Match match in ParagraphRegex.Matches(annotatedHtml))
            {
                var paragraphId = match.Groups["id"].Value;
                // Converted with the same converter as the whole chapter so its characters line up
                // with chapterText offsets; trimmed because surrounding whitespace may differ in
                // the joined chapter text.
                var innerText = ReaderContentConverter.ConvertText(match.Groups["inner"].Value).Trim();
                if (innerText.Length == 0)
                {
                    continue;
                }

                // Ordinal, exact match. Searching from the cursor keeps two paragraphs with
                // identical text from both landing on the first occurrence.
                var start = chapterText.IndexOf(innerText, cursor, StringComparison.Ordinal);
                if (start < 0)
                {
                    // An unfound paragraph is skipped without moving the cursor, so later
                    // paragraphs can still match.
                    continue;
                }

                ranges.Add(new ParagraphRange(paragraphId, start, start + innerText.Length));
                // End is exclusive; e.g. text found at 120 with length 30 gives [120,150) and the
                // next search starts at 150.
                cursor = start + innerText.Length;
            }
        }

        return new ParagraphPageMapper(ranges);
    }

    /// <summary>
    /// Paragraph ids overlapping <c>[pageStart, pageStart + pageLength)</c>,
    /// in document order. Overlap (not containment) so a paragraph spanning a
    /// page boundary is associated with BOTH pages.
    /// </summary>
    public IReadOnlyList<string> ParagraphIdsIntersecting(int pageStart, int pageLength)
    {
        // With pageLength 0 no range can satisfy both conditions, so the result is empty.
        var pageEnd = pageStart + pageLength;
        var ids = new List<string>();
        foreach (var range in _ranges)
        {
            // Half-open overlap: a range ending exactly at pageStart belongs only to the earlier
            // page.
            if (range.Start < pageEnd && range.End > pageStart)
            {
                ids.Add(range.ParagraphId);
            }
        }

        return ids;
    }

    /// <summary>
    /// The first paragraph on the page, or — for an image-only/gap page —
    /// the preceding paragraph. Returns "whole" when there are no annotations
    /// at all.
    /// </summary>
    public string AnchorForPage(int pageStart, int pageLength)
    {
        if (!HasAnnotations)
        {
            return "whole";
        }

        var intersecting = ParagraphIdsIntersecting(pageStart, pageLength);
        if (intersecting.Count > 0)
        {
            return intersecting[0];
        }

        // Gap page (no resolvable paragraph text): fall back to the last
        // paragraph that starts at or before this page's start, else the
        // first paragraph overall.
        ParagraphRange? best = null;
        foreach (var range in _ranges)
        {
            // Ranges are in ascending start order, so the last match is the closest preceding
            // paragraph.
            if (range.Start <= pageStart)
            {
                best = range;
            }
        }

        // _ranges[0] is safe here because HasAnnotations was checked above.
        return (best ?? _ranges[0]).ParagraphId;
    }

    /// <summary>
    /// Finds the paragraph containing a chapter-text character offset.
    /// </summary>
    public bool TryMapChapterOffset(int chapterOffset, out string paragraphId, out int paragraphOffset)
    {
        foreach (var range in _ranges)
        {
            // End is exclusive, so an offset in the gap between paragraphs maps to none.
            if (chapterOffset >= range.Start && chapterOffset < range.End)
            {
                paragraphId = range.ParagraphId;
                paragraphOffset = chapterOffset - range.Start;
                return true;
            }
        }

        paragraphId = string.Empty;
        paragraphOffset = 0;
        return false;
    }

    /// <summary>The resolved range of a paragraph.</summary>
    public ParagraphRange? RangeFor(string paragraphId)
    {
        foreach (var range in _ranges)
        {
            // Ordinal comparison; the first match wins if an id appears twice.
            if (range.ParagraphId == paragraphId)
            {
                return range;
            }
        }

        return null;
    }

    public sealed record ParagraphRange(string ParagraphId, int Start, int End);
}
