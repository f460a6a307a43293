/*
 * Offline story cache: looks up a story by id or slug, saves it with its OfflineCacheSource,
 * evicts one story or purges all, reads a story's source, and lists downloaded stories, bundled
 * ids or every cached story.
 */
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

public interface IOfflineStoryCache
{
    bool IsSupported { get; }
    /// <summary>
    /// Both id and slug are nullable, so a lookup may pass either one.
    /// </summary>
    Task<StoryDetailDto?> TryGetAsync(int? id, string? slug, CancellationToken ct = default);
    Task SaveAsync(StoryDetailDto story, OfflineCacheSource source, CancellationToken ct = default);
    Task EvictAsync(int storyId, CancellationToken ct = default);
    Task PurgeAllAsync(CancellationToken ct = default);
    Task<OfflineCacheSource?> TryGetSourceAsync(int storyId, CancellationToken ct = default);
    Task<IReadOnlyList<StoryDetailDto>> ListDownloadedAsync(CancellationToken ct = default);
    Task<IReadOnlyList<int>> ListBundledIdsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<StoryDetailDto>> ListCachedAsync(CancellationToken ct = default);
}
