using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Pure resolution of reader deep links from freshly loaded story detail. Kept static and free of Blazor/JS references so it is
/// unit-testable in isolation.
/// </summary>
public static class InstallmentDeepLink
{
    /// <summary>
    /// The reader deep link for a chapter of an already-loaded story, using the chapter start pages from
    /// <c>ReaderPagination.ComputeChapterStartPages</c> over the chapters in their order.
    /// <b>Fallback to page 1</b> when the chapter is missing from the start map.
    /// </summary>
    public static string ResolveChapterReadPath(StoryDetailDto story, int chapterId)
    {
        // A null story throws, but a story without chapters still yields a link to page 1.
        ArgumentNullException.ThrowIfNull(story);
        // Chapters are sorted by OrderIndex first because the start pages depend on the chapters'
        // sequence, not on their load order.
        var startPages = ReaderPagination.ComputeChapterStartPages(
            story.Chapters.OrderBy(c => c.OrderIndex)
                .Select(c => new ReaderChapter(c.Id, c.Title, c.Content))
                .ToArray());
        // Unknown chapter id -> page 1.
        var page = startPages.GetValueOrDefault(chapterId, 1);
        // The slug is inserted unencoded, so the link is only as well-formed as the stored slug.
        return $"/stories/{story.Slug}/read/{page}";
    }
}
