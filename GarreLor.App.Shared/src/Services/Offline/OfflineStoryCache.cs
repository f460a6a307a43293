using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The real <see cref="IOfflineStoryCache"/>: owns one
/// <see cref="IOfflineStore"/> per signed-in user and moves
/// <see cref="StoryDetailDto"/> in and out of it as JSON.
///
/// <para><b>Storing the whole DTO as JSON rather than decomposing it.</b> The
/// story only ever needs to be re-rendered whole, so it is stored whole, using
/// the generic <c>JsonSerializer</c> overloads.</para>
///
/// <para>The database path is keyed by the signed-in user, so the store is
/// reopened whenever the user changes.</para>
/// </summary>
public sealed class OfflineStoryCache : IOfflineStoryCache, IAsyncDisposable
{
    private readonly IAuthState _authState;
    private readonly IOfflineStorePaths _paths;
    private readonly IOfflineStoreFactory _factory;
    private readonly IOfflineAudioStore _audio;
    private readonly ILogger<OfflineStoryCache> _logger;

    /// <summary>The store for <see cref="_openedForSub"/>, opened lazily.</summary>
    private IOfflineStore? _store;

    /// <summary>
    /// Who <see cref="_store"/> was opened for. A change here means the signed-in
    /// user changed mid-circuit, and the store — and with it the database file —
    /// must follow, or one user's cache leaks into another's.
    /// </summary>
    private string? _openedForSub;

    private readonly SemaphoreSlim _storeLock = new(1, 1);

    public OfflineStoryCache(
        IAuthState authState,
        IOfflineStorePaths paths,
        IOfflineStoreFactory factory,
        IOfflineAudioStore audio,
        ILogger<OfflineStoryCache>? logger = null)
    {
        _authState = authState;
        _paths = paths;
        _factory = factory;
        _audio = audio;
        _logger = logger ?? NullLogger<OfflineStoryCache>.Instance;
    }

    public bool IsSupported => true;

    public async Task<StoryDetailDto?> TryGetAsync(int? id, string? slug, CancellationToken ct = default)
    {
        try
        {
            IOfflineStore? store = await GetStoreAsync(ct).ConfigureAwait(false);
            if (store is null)
            {
                return null;
            }

            // With no id, the store lookup is skipped and the slug scan below is the only way to
            // find the row.
            CachedStoryRecord? record = id is { } value
                ? await store.GetStoryAsync(value, ct).ConfigureAwait(false)
                : null;

            // A slug-only read also hits when the caller has no id. Resolved as a
            // bounded scan rather than a dedicated column.
            if (record is null && !string.IsNullOrWhiteSpace(slug))
            {
                IReadOnlyList<CachedStoryRecord> all = await store.ListStoriesAsync(ct).ConfigureAwait(false);
                // Slugs are matched case-insensitively, and the first matching row wins if more
                // than one shares a slug.
                record = all.FirstOrDefault(r =>
                    string.Equals(r.Slug, slug, StringComparison.OrdinalIgnoreCase));
            }

            if (record is null)
            {
                return null;
            }

            // Only a real hit refreshes LastReadAtUtc, which eviction can use to rank automatic
            // entries.
            await store.TouchLastReadAsync(record.StoryId, DateTimeOffset.UtcNow, ct).ConfigureAwait(false);
            return JsonSerializer.Deserialize<StoryDetailDto>(record.PayloadJson);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "OfflineStoryCache.TryGetAsync: failed for id={StoryId} slug={Slug} — treating as a cache miss.",
                id, slug);
            return null;
        }
    }

    public async Task SaveAsync(
        StoryDetailDto story,
        OfflineCacheSource source,
        CancellationToken ct = default)
    {
        try
        {
            IOfflineStore? store = await GetStoreAsync(ct).ConfigureAwait(false);
            if (store is null)
            {
                return;
            }

            DateTimeOffset now = DateTimeOffset.UtcNow;

            // The existing row is read before the overwrite so its source and last-read time can
            // be carried forward.
            CachedStoryRecord? existing = await store.GetStoryAsync(story.Id, ct).ConfigureAwait(false);

            // A partial re-save must not un-download a copy the user committed.
            OfflineCacheSource retainedSource = OfflineCachePolicy.Retain(existing?.Source, source);
            // A pass that has not *read* the story must not refresh LastReadAtUtc.
            DateTimeOffset lastReadAt = existing is not null
                && OfflineCachePolicy.PreservesExistingLastRead(source)
                ? existing.LastReadAtUtc
                : now;

            var record = new CachedStoryRecord(
                StoryId: story.Id,
                Slug: story.Slug,
                Language: story.Language,
                PayloadJson: JsonSerializer.Serialize(story),
                Source: retainedSource,
                IsPinned: OfflineCachePolicy.IsPinned(retainedSource),
                StoredAt: now,
                LastReadAtUtc: lastReadAt);

            // The new row is written before eviction runs, so the story just saved counts against
            // the cap.
            await store.UpsertStoryAsync(record, ct).ConfigureAwait(false);

            // Premium accounts keep up to 20 automatic entries, everyone else one.
            int maxAutoEntries = _authState.CurrentUser?.IsPremium == true
                ? 20
                : 1;

            IReadOnlyList<CachedStoryRecord> all = await store.ListStoriesAsync(ct).ConfigureAwait(false);
            IReadOnlyList<int> evict =
                OfflineCachePolicy.SelectForEviction(all, maxAutoEntries);
            // The audio for an evicted story is deleted after its row; if the row delete throws,
            // the audio stays behind and the whole save is logged as failed.
            foreach (int evictId in evict)
            {
                await store.DeleteStoryAsync(evictId, ct).ConfigureAwait(false);
                await _audio.DeleteAsync(evictId, ct).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // A failed write must never cost the user the online story they are
            // actively reading. Swallowed, not rethrown.
            _logger.LogWarning(ex,
                "OfflineStoryCache.SaveAsync: failed for story {StoryId} — the story stays uncached.",
                story.Id);
        }
    }

    public async Task EvictAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            IOfflineStore? store = await GetStoreAsync(ct).ConfigureAwait(false);
            if (store is null)
            {
                return;
            }

            // Unlike eviction in SaveAsync, this removes only the row and leaves any audio for the
            // story in place.
            await store.DeleteStoryAsync(storyId, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "OfflineStoryCache.EvictAsync: failed for story {StoryId}.", storyId);
        }
    }

    public async Task PurgeAllAsync(CancellationToken ct = default)
    {
        // The user is captured before the store is torn down, so the directory
        // resolved below is the one belonging to the outgoing user.
        string? sub = _authState.CurrentUser?.Sub;

        // The purge takes the same lock as GetStoreAsync, so no store can be opened for the
        // outgoing user while its directory is deleted.
        await _storeLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Close the handle first, so the delete below is not blocked by it.
            if (_store is not null)
            {
                await _store.DisposeAsync().ConfigureAwait(false);
                _store = null;
                _openedForSub = null;
            }

            // The whole directory, not just the database: the audio files sit
            // beside it and must go too.
            string root = _paths.RootFor(sub);

            try
            {
                if (Directory.Exists(root))
                {
                    Directory.Delete(root, recursive: true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "OfflineStoryCache.PurgeAllAsync: failed to delete '{Root}' — the outgoing user's cache may remain on disk.",
                    root);
            }
        }
        finally
        {
            _storeLock.Release();
        }
    }

    /// <summary>
    /// Returns the <see cref="OfflineCacheSource"/> recorded for
    /// <paramref name="storyId"/>, or <c>null</c> when the story is not cached at
    /// all. One primary-key read, no story deserialization.
    /// </summary>
    public async Task<OfflineCacheSource?> TryGetSourceAsync(int storyId, CancellationToken ct = default)
    {
        try
        {
            IOfflineStore? store = await GetStoreAsync(ct).ConfigureAwait(false);
            if (store is null)
            {
                return null;
            }

            CachedStoryRecord? record = await store.GetStoryAsync(storyId, ct).ConfigureAwait(false);
            return record?.Source;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "OfflineStoryCache.TryGetSourceAsync: failed for story {StoryId} — treating as not cached.",
                storyId);
            return null;
        }
    }

    /// <summary>
    /// Every story the user <b>committed to download</b> — those recorded as
    /// <see cref="OfflineCacheSource.Explicit"/> only.
    ///
    /// <para>This deliberately does <em>not</em> return every cached story. The
    /// automatic cache accumulates a capped copy of each story the user reads,
    /// and those are evictable — an unrelated reader save must not appear as a
    /// download the user never made.</para>
    /// </summary>
    public async Task<IReadOnlyList<StoryDetailDto>> ListDownloadedAsync(CancellationToken ct = default)
    {
        try
        {
            IOfflineStore? store = await GetStoreAsync(ct).ConfigureAwait(false);
            if (store is null)
            {
                return Array.Empty<StoryDetailDto>();
            }

            IReadOnlyList<CachedStoryRecord> all = await store.ListStoriesAsync(ct).ConfigureAwait(false);
            var results = new List<StoryDetailDto>();
            // Only Explicit (downloaded) rows are listed; Auto and Bundled rows are skipped here even when
            // they decode.
            foreach (CachedStoryRecord record in all.Where(r =>
                         r.Source == OfflineCacheSource.Explicit))
            {
                try
                {
                    StoryDetailDto? story = JsonSerializer.Deserialize<StoryDetailDto>(record.PayloadJson);
                    if (story is not null)
                    {
                        results.Add(story);
                    }
                }
                catch (JsonException ex)
                {
                    // A row that stops deserializing after a DTO change must not
                    // take the whole downloads list down with it.
                    _logger.LogWarning(ex,
                        "OfflineStoryCache.ListDownloadedAsync: downloaded story {StoryId} would not deserialize; skipping it.",
                        record.StoryId);
                }
            }

            return results;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "OfflineStoryCache.ListDownloadedAsync: failed — treating as no downloads.");
            return Array.Empty<StoryDetailDto>();
        }
    }

    /// <summary>
    /// The id of every cached row recorded as
    /// <see cref="OfflineCacheSource.Bundled"/>.
    /// </summary>
    public async Task<IReadOnlyList<int>> ListBundledIdsAsync(CancellationToken ct = default)
    {
        try
        {
            IOfflineStore? store = await GetStoreAsync(ct).ConfigureAwait(false);
            if (store is null)
            {
                return Array.Empty<int>();
            }

            IReadOnlyList<CachedStoryRecord> all = await store.ListStoriesAsync(ct).ConfigureAwait(false);
            return all.Where(r => r.Source == OfflineCacheSource.Bundled)
                .Select(r => r.StoryId)
                .ToList();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "OfflineStoryCache.ListBundledIdsAsync: failed — treating as no bundled rows.");
            return Array.Empty<int>();
        }
    }

    public async Task<IReadOnlyList<StoryDetailDto>> ListCachedAsync(CancellationToken ct = default)
    {
        try
        {
            IOfflineStore? store = await GetStoreAsync(ct).ConfigureAwait(false);
            if (store is null)
            {
                return Array.Empty<StoryDetailDto>();
            }

            IReadOnlyList<CachedStoryRecord> all = await store.ListStoriesAsync(ct).ConfigureAwait(false);
            // Sized for every row; rows that fail to decode or come back null are simply not
            // added.
            var results = new List<StoryDetailDto>(all.Count);
            foreach (CachedStoryRecord record in all)
            {
                StoryDetailDto? story = null;
                try
                {
                    story = JsonSerializer.Deserialize<StoryDetailDto>(record.PayloadJson);
                }
                catch (JsonException ex)
                {
                    // A single row that fails to decode must not fail the whole
                    // offline shelf. Skipped, logged, never fatal.
                    _logger.LogWarning(ex,
                        "OfflineStoryCache.ListCachedAsync: cached story {StoryId} would not deserialize; skipping it.",
                        record.StoryId);
                }

                if (story is not null)
                {
                    results.Add(story);
                }
            }

            return results;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "OfflineStoryCache.ListCachedAsync: failed — treating as an empty cache.");
            return Array.Empty<StoryDetailDto>();
        }
    }

    /// <summary>
    /// Returns the open store for the current user, opening (or re-opening, if
    /// the user changed) it on first use.
    ///
    /// <para>Serializes <see cref="_store"/>'s <i>creation</i> only; the lock is
    /// not held across the queries that callers then run on the store.</para>
    ///
    /// <para>Returns <c>null</c> and logs, rather than throwing, when the store
    /// cannot be opened — every call site treats "no cache" as the normal answer.</para>
    /// </summary>
    private async Task<IOfflineStore?> GetStoreAsync(CancellationToken ct)
    {
        // Snapshot once, here, so the user cannot change between the comparison
        // and the open below.
        string? sub = _authState.CurrentUser?.Sub;

        // Every cache call passes through this lock once, so concurrent first calls open exactly
        // one store.
        await _storeLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A null sub is a valid key too: two signed-out calls share the same store.
            if (_store is not null
                && string.Equals(_openedForSub, sub, StringComparison.Ordinal))
            {
                return _store;
            }

            if (_store is not null)
            {
                // The old user's store is closed before the new one opens, so only one database
                // handle is ever held at a time.
                await _store.DisposeAsync().ConfigureAwait(false);
                _store = null;
                _openedForSub = null;
            }

            // If the open throws, _store stays null, so the next call retries the open instead of
            // reusing a broken handle.
            _store = _factory.Open(_paths.DatabasePathFor(sub));
            _openedForSub = sub;
            return _store;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "OfflineStoryCache: failed to open the offline store — offline cache disabled for this call.");
            return null;
        }
        finally
        {
            _storeLock.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Waits without a token so disposal cannot be cancelled out from under an open store.
        await _storeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_store is not null)
            {
                await _store.DisposeAsync().ConfigureAwait(false);
                _store = null;
                _openedForSub = null;
            }
        }
        finally
        {
            _storeLock.Release();
        }
    }
}
