using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI implementation of the offline audio store. The downloaded audio bytes and the
/// cached audio metadata live as files under the user-scoped blob root
/// (<see cref="FileBlobStore"/>); the per-chapter download records (story, chapter, size)
/// live in the on-device offline store. User-scoped by the signed-in user's subject.
///
/// Writes, deletes, size queries and metadata reads contain their own failures —
/// offline storage must not crash an operation: an unreadable file degrades to
/// "not downloaded" (callers then fall back to the server stream), and a failed delete
/// leaves an orphan the next successful delete or a fresh overwrite reclaims.
/// </summary>
public sealed class MauiOfflineAudioStore : IOfflineAudioStore
{
    private readonly IAuthState _authState;
    private readonly IOfflineStorePaths _paths;
    private readonly IOfflineStoreFactory _factory;
    private readonly IBackupExclusion _backupExclusion;
    private readonly ILogger<MauiOfflineAudioStore> _logger;

    public MauiOfflineAudioStore(
        IAuthState authState,
        IOfflineStorePaths paths,
        IOfflineStoreFactory factory,
        IBackupExclusion backupExclusion,
        ILogger<MauiOfflineAudioStore> logger)
    {
        _authState = authState;
        _paths = paths;
        _factory = factory;
        _backupExclusion = backupExclusion;
        _logger = logger;
    }

    public bool IsSupported => true;

    /// <summary>
    /// Built fresh on each call so the blob root follows whoever is signed in now; a null subject
    /// still goes through BlobRootFor.
    /// </summary>
    private FileBlobStore Blobs() => new FileBlobStore(MauiOfflineStorePaths.BlobRootFor(_authState.CurrentUser?.Sub), _backupExclusion);

    /// <summary>
    /// Opened per operation and disposed by the caller, so no store handle outlives a sign-in
    /// change.
    /// </summary>
    private IOfflineStore OpenStore() => _factory.Open(_paths.DatabasePathFor(_authState.CurrentUser?.Sub));

    /// <inheritdoc />
    public async Task SaveChapterAsync(int storyId, int chapterId, Stream content, CancellationToken ct = default)
    {
        try
        {
            // The blob is written before the record; if the upsert fails the file remains without
            // a record and is counted by GetTotalBytesAsync but not by GetStoryBytesAsync.
            var savedPath = await Blobs().SaveAsync(OfflineAudioPolicy.BlobPathFor(storyId, chapterId), content, ct).ConfigureAwait(false);
            // Size is read back from disk so the record matches what was actually written.
            var bytes = new FileInfo(savedPath).Length;
            await using var store = OpenStore();
            await store.UpsertDownloadedAudioAsync(
                new DownloadedAudioRecord(storyId, chapterId, bytes, DateTimeOffset.UtcNow),
                ct).ConfigureAwait(false);
        }
        catch (IOException)
        {
            // Explicit: the caller rolls back on a *failed* save — logging-and-swallowing
            // here would fake a success.
            throw;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failed local save is logged and surfaced so the caller can roll back.
            _logger.LogWarning(ex, "Could not save downloaded audio for story {StoryId} chapter {ChapterId}.", storyId, chapterId);
            throw;
        }
    }

    /// <inheritdoc />
    public Task<string?> TryResolveLocalPathAsync(int storyId, int chapterId, CancellationToken ct = default)
    {
        var blobs = Blobs();
        var relativePath = OfflineAudioPolicy.BlobPathFor(storyId, chapterId);
        if (!blobs.Exists(relativePath))
        {
            return Task.FromResult<string?>(null);
        }
        // Recomputes the same root as Blobs(), so the path matches the blob just checked.
        return Task.FromResult<string?>(Path.GetFullPath(Path.Combine(MauiOfflineStorePaths.BlobRootFor(_authState.CurrentUser?.Sub), relativePath)));
    }

    /// <inheritdoc />
    public async Task<bool> HasAudioAsync(int storyId, CancellationToken ct = default)
    {
        // Judged from records, not files: a record whose file was lost still counts as downloaded
        // here; failures are not caught.
        await using var store = OpenStore();
        var records = await store.ListDownloadedAudioAsync(storyId, ct).ConfigureAwait(false);
        return records.Count > 0;
    }

    /// <inheritdoc />
    public Task<long> GetTotalBytesAsync(CancellationToken ct = default)
    {
        try
        {
            // Measures the whole user blob root, including cached metadata and orphaned files.
            return Task.FromResult(Blobs().GetTotalBytes());
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Could not compute the total downloaded audio size.");
            return Task.FromResult(0L);
        }
    }

    /// <inheritdoc />
    public async Task<long> GetStoryBytesAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            await using var store = OpenStore();
            var records = await store.ListDownloadedAudioAsync(storyId, ct).ConfigureAwait(false);
            // Sums recorded sizes, so audio saved without a record is excluded.
            return records.Sum(r => r.Bytes);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Could not compute downloaded audio size for story {StoryId}.", storyId);
            return 0L;
        }
    }

    /// <inheritdoc />
    public async Task DeleteAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            var blobs = Blobs();
            await using var store = OpenStore();
            // Blob files are removed before records so a failure mid-loop leaves records pointing
            // at the remaining files, letting a retry find them.
            foreach (var record in await store.ListDownloadedAudioAsync(storyId, ct).ConfigureAwait(false))
            {
                blobs.Delete(OfflineAudioPolicy.BlobPathFor(record.StoryId, record.ChapterId));
            }
            blobs.Delete(OfflineAudioPolicy.MetadataBlobPathFor(storyId));
            await store.DeleteDownloadedAudioForStoryAsync(storyId, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Best-effort: a half-deleted story self-heals — the next successful
            // delete finishes the job.
            _logger.LogWarning(ex, "Could not delete downloaded audio for story {StoryId}.", storyId);
        }
    }

    /// <inheritdoc />
    public async Task SaveAudioMetadataAsync(int storyId, StoryAudioDto dto, CancellationToken ct = default)
    {
        try
        {
            // Serialized to memory first so a serializer failure never leaves a partial metadata
            // file.
            var json = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(dto);
            using var stream = new MemoryStream(json, writable: false);
            await Blobs().SaveAsync(OfflineAudioPolicy.MetadataBlobPathFor(storyId), stream, ct).ConfigureAwait(false);
        }
        catch (IOException)
        {
            // IO failures propagate so the caller can tell the metadata was not cached.
            throw;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Could not cache audio metadata for story {StoryId}.", storyId);
        }
    }

    /// <inheritdoc />
    public async Task<StoryAudioDto?> TryGetAudioMetadataAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            var blobs = Blobs();
            var metadataPath = OfflineAudioPolicy.MetadataBlobPathFor(storyId);
            if (!blobs.Exists(metadataPath))
            {
                return null;
            }
            await using var stream = blobs.OpenRead(metadataPath);
            // A corrupt or unreadable file is logged and reported as null; a JSON literal null
            // also yields null.
            return await System.Text.Json.JsonSerializer.DeserializeAsync<StoryAudioDto>(stream, cancellationToken: ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Could not read cached audio metadata for story {StoryId}.", storyId);
            return null;
        }
    }
}
