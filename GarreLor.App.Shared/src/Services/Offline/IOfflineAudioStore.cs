/*
 * Stores downloaded chapter audio for each story and chapter, resolves a local path for playback,
 * reports presence and byte sizes for one story or for all, deletes a story's audio, and keeps
 * that story's audio metadata.
 */
using GarreLor.App.Shared.Services;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

public interface IOfflineAudioStore
{
    bool IsSupported { get; }
    Task SaveChapterAsync(int storyId, int chapterId, Stream content, CancellationToken ct = default);
    /// <summary>
    /// The path is nullable, so callers must handle a chapter that has no local copy.
    /// </summary>
    Task<string?> TryResolveLocalPathAsync(int storyId, int chapterId, CancellationToken ct = default);
    Task<bool> HasAudioAsync(int storyId, CancellationToken ct = default);
    Task<long> GetTotalBytesAsync(CancellationToken ct = default);
    Task<long> GetStoryBytesAsync(int storyId, CancellationToken ct = default);
    Task DeleteAsync(int storyId, CancellationToken ct = default);
    Task SaveAudioMetadataAsync(int storyId, StoryAudioDto dto, CancellationToken ct = default);
    Task<StoryAudioDto?> TryGetAudioMetadataAsync(int storyId, CancellationToken ct = default);
}
