/*
 * Downloads a story for offline use with options, progress and cancellation, and returns a
 * DownloadOutcome; it also removes a story and caches a single chapter on play, with audio details
 * optional.
 */
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

public interface IOfflineDownloadManager
{
    bool IsSupported { get; }
    Task<DownloadOutcome> DownloadAsync(int storyId, DownloadOptions options, IProgress<DownloadProgress>? progress, CancellationToken ct);
    Task RemoveAsync(int storyId, CancellationToken ct);
    Task CacheChapterOnPlayAsync(int storyId, int chapterId, StoryAudioDto? audio, CancellationToken ct);
}
