using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Default <see cref="IOfflineAudioStore"/> that persists nothing, so the Blazor
/// Server host resolves offline behavior as a no-op without native bindings. Callers
/// observe <see cref="IsSupported"/> == false and hide offline UI.
/// </summary>
public sealed class NoOpOfflineAudioStore : IOfflineAudioStore
{
    /// <summary>
    /// False tells callers to hide offline UI, so the other members are never expected to hold
    /// data.
    /// </summary>
    public bool IsSupported => false;

    public Task SaveChapterAsync(int storyId, int chapterId, Stream content, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Null means no local file exists, so playback uses the remote source.
    /// </summary>
    public Task<string?> TryResolveLocalPathAsync(int storyId, int chapterId, CancellationToken ct = default)
        => Task.FromResult<string?>(null);

    public Task<bool> HasAudioAsync(int storyId, CancellationToken ct = default)
        => Task.FromResult(false);

    /// <summary>
    /// Zero bytes, so storage usage shows nothing kept on this host.
    /// </summary>
    public Task<long> GetTotalBytesAsync(CancellationToken ct = default)
        => Task.FromResult(0L);

    public Task<long> GetStoryBytesAsync(int storyId, CancellationToken ct = default)
        => Task.FromResult(0L);

    public Task DeleteAsync(int storyId, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// The metadata is discarded, so TryGetAudioMetadataAsync always returns null afterwards.
    /// </summary>
    public Task SaveAudioMetadataAsync(int storyId, StoryAudioDto dto, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task<StoryAudioDto?> TryGetAudioMetadataAsync(int storyId, CancellationToken ct = default)
        => Task.FromResult<StoryAudioDto?>(null);
}
