using System.Collections.Generic;
using GarreLor.Shared.Content;

namespace GarreLor.App.Shared.Components;

/// <summary>Flow/paging helpers for <see cref="StoryReader"/>.
/// The model render splices inline SVG views at their <see cref="Slices"/>
/// boundaries; these helpers expose the same page geometry for page counts, the
/// naive/synced chapter-start maps, and the backend offset → page resolver.</summary>
internal static class ReaderPagination
{
    /// <summary>
    /// One entry per chapter, in input order; Slices keeps the split of Normalized.Text, so every
    /// slice offset is measured in normalized text.
    /// </summary>
    internal readonly record struct ChapterPages(
        ReaderChapter Chapter,
        bool HasTitle,
        ReaderContentConverter.Result Normalized,
        IReadOnlyList<StoryReader.PageSlice> Slices);

    /// <summary>Normalize + split every chapter into pages — the single source of
    /// truth shared by the render model, paging math and the offset resolver.</summary>
    internal static IReadOnlyList<ChapterPages> Paginate(IReadOnlyList<ReaderChapter>? chapters)
    {
        var result = new List<ChapterPages>();
        if (chapters is null || chapters.Count == 0)
        {
            return result;
        }

        foreach (var chapter in chapters)
        {
            var normalized = ReaderContentConverter.Convert(chapter.Content);
            var hasTitle = !string.IsNullOrWhiteSpace(chapter.Title);
            var slices = StoryReader.SplitIntoPages(normalized.Text, hasTitle);
            result.Add(new ChapterPages(chapter, hasTitle, normalized, slices));
        }

        return result;
    }

    /// <summary>chapterId → page index (1-based) where that chapter begins. Used by
    /// the naive controls (flip just past the current chapter's end).</summary>
    internal static IReadOnlyDictionary<int, int> ComputeChapterStartPages(
        IReadOnlyList<ReaderChapter>? chapters)
    {
        var map = new Dictionary<int, int>();
        var pageIndex = 1;
        foreach (var pages in Paginate(chapters))
        {
            // A chapter that yields no slices takes no page, and its id gets no start page.
            if (pages.Slices.Count == 0)
            {
                continue;
            }

            if (pages.Chapter.ChapterId is { } id)
            {
                // TryAdd keeps the first start page when two chapters share an id.
                map.TryAdd(id, pageIndex);
            }

            // Example: chapters of 3 and 2 pages start at pages 1 and 4, and the next starts at 6.
            pageIndex += pages.Slices.Count;
        }

        return map;
    }

    /// <summary>Resolves a backend <c>(chapterId, characterOffset)</c> to the global
    /// displayed page. Each slice maps to exactly one displayed page: the first slice
    /// whose text ends past the offset, or the chapter's last slice.
    /// Unknown offsets → page 1.</summary>
    internal static int ResolveOffsetToPage(
        IReadOnlyList<ReaderChapter>? chapters,
        int? chapterId,
        int? characterOffset)
    {
        if (chapterId is null)
        {
            return 1;
        }

        var pageIndex = 1;
        foreach (var pages in Paginate(chapters))
        {
            if (pages.Slices.Count == 0)
            {
                continue;
            }

            // Must skip empty chapters exactly as ComputeChapterStartPages does, or the two page
            // numberings drift apart.
            if (pages.Chapter.ChapterId != chapterId)
            {
                pageIndex += pages.Slices.Count;
                continue;
            }

            // A missing or negative offset means the chapter's first page.
            var offset = System.Math.Max(0, characterOffset ?? 0);
            for (var i = 0; i < pages.Slices.Count; i++)
            {
                var slice = pages.Slices[i];
                var isLast = i == pages.Slices.Count - 1;
                // The end bound is exclusive: for a slice starting at 0 with 100 characters,
                // offset 100 falls on the next slice, and any offset past the text lands on the
                // last slice.
                if (offset < slice.StartOffset + slice.Text.Length || isLast)
                {
                    return pageIndex + i;
                }
            }

            return pageIndex;
        }

        // Reached when no chapter with pages has this id.
        return 1;
    }
}
