/*
 * Reports reading and listening progress per story, reads it back for one story, for the home list
 * or for the library, and exposes the pending sync count and a manual sync trigger. The report
 * parameters mirror those of the enqueue calls on IPendingProgressWriteQueue.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public interface IReadingProgressService
{
    event Action? OnChanged;
    Task ReportAsync(int storyId, int percent, bool isCompleted, int? page = null, int? chapterId = null, int? characterOffset = null);
    Task ReportListeningAsync(int storyId, int audioPercent, bool isAudioCompleted, int? chapterId = null, double? positionSeconds = null);
    Task<MyStoryReadingProgressDto?> GetForStoryAsync(int storyId);
    Task<IReadOnlyList<StoryWithProgressDto>> GetAllForHomeAsync(IReadOnlyList<StoryDto> availableStories);
    Task<IReadOnlyList<StoryWithProgressDto>> GetAllForLibraryAsync();
    Task OnVisibilityChangedAsync();
    Task<int> GetPendingSyncCountAsync();
    Task<ReadingProgressSyncResult> TriggerSyncAsync();
}
