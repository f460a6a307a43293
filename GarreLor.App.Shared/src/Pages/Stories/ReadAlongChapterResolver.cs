/*
 * Returns the chapter whose Id equals trackChapterId. Failing that, it returns the only chapter
 * when the track has no chapter id and the list holds exactly one. Otherwise, including for a null
 * or empty list, it returns null.
 */
namespace GarreLor.App.Shared.Pages.Stories;

using GarreLor.Shared.DTOs;

/// <summary>
/// Pure resolution of which chapter a read-along track belongs to.
/// </summary>
public static class ReadAlongChapterResolver
{
    public static ChapterDto? Resolve(IReadOnlyList<ChapterDto>? chapters, int? trackChapterId)
    {
        if (chapters == null || chapters.Count == 0)
        {
            return null;
        }

        var byId = chapters.FirstOrDefault(c => c.Id == trackChapterId);

        if (byId != null)
        {
            return byId;
        }

        if (trackChapterId.HasValue || chapters.Count != 1)
        {
            return null;
        }

        return chapters[0];
    }
}
