using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Default <see cref="IOfflineDownloadManager"/>: offline downloads are unsupported on the Blazor
/// Server host, so every entry is a harmless no-op returning <see cref="DownloadOutcome.Failed"/>
/// (callers gate on <see cref="IsSupported"/> and hide the affordances).
/// </summary>
public sealed class NoOpOfflineDownloadManager : IOfflineDownloadManager
{
    /// <inheritdoc />
    public bool IsSupported => false;

    /// <inheritdoc />
    public Task<DownloadOutcome> DownloadAsync(int storyId, DownloadOptions options,
        IProgress<DownloadProgress>? progress, CancellationToken ct)
        => Task.FromResult(DownloadOutcome.Failed);

    /// <inheritdoc />
    public Task RemoveAsync(int storyId, CancellationToken ct) => Task.CompletedTask;

    /// <inheritdoc />
    public Task CacheChapterOnPlayAsync(int storyId, int chapterId, StoryAudioDto audio, CancellationToken ct)
        => Task.CompletedTask;
}
