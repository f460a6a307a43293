namespace GarreLor.App.Shared.Components;

/// <summary>
/// The chapter-1 prose shown on the story detail page: the first pages of the first chapter, in the
/// reader's own pagination, split into paragraphs, with the reader page to continue at when the
/// story goes on past the excerpt.
/// </summary>
internal static class ChapterProseExcerpt
{
    /// <summary>Pages shown when the configured count is outside 1–10 (see AdsRuntimeConfigDto).</summary>
    internal const int DefaultProseMaxPages = 2;

    internal sealed record Result(IReadOnlyList<string> Paragraphs, int? ContinueAtPage)
    {
        public static Result Empty { get; } = new(Array.Empty<string>(), null);
    }

    internal static Result Build(IReadOnlyList<ReaderPagination.ChapterPages> paginated, int pageCount)
    {
        if (paginated.Count == 0 || paginated[0].Slices.Count == 0)
        {
            return Result.Empty;
        }

        var maxPages = pageCount is >= 1 and <= 10 ? pageCount : DefaultProseMaxPages;
        var slices = paginated[0].Slices;
        var shown = Math.Min(maxPages, slices.Count);
        var text = string.Join(" ", slices.Take(shown).Select(s => s.Text.Trim()));
        var paragraphs = text
            .Split("\n\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();

        // Reader pages are 1-based and the first chapter starts at page 1, so the next page is
        // shown + 1 whenever the story holds more pages than the excerpt.
        var totalPages = paginated.Sum(p => p.Slices.Count);
        return new Result(paragraphs, totalPages > shown ? shown + 1 : null);
    }
}
