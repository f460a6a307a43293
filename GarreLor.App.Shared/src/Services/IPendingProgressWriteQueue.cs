namespace GarreLor.App.Shared.Services;

/// <summary>
/// The signed-in reading-progress outbox: every report is queued here first and removed only
/// after the server accepted it, so a failed upload never loses a report.
/// </summary>
public interface IPendingProgressWriteQueue
{
    Task EnqueueAsync(int storyId, int percent, bool isCompleted, int? page = null, int? chapterId = null, int? characterOffset = null);
    Task EnqueueListeningAsync(int storyId, int audioPercent, bool isAudioCompleted, int? chapterId = null, double? positionSeconds = null);
    Task<IReadOnlyList<PendingProgressWrite>> SnapshotAsync();
    Task RemoveSettledAsync(IReadOnlyCollection<PendingProgressWrite> settled);
    Task<int> CountAsync();
    Task ClearAsync();
}
