/*
 * Records reading and listening progress per story. When signed in, it puts writes into a
 * persistent outbox and drains that outbox to the server's merge endpoint. When anonymous, it
 * writes them to a local store. On sign-in, whether already signed in at construction or via the
 * auth-changed event, it uploads the anonymous store once, drains the outbox, and binds a browser
 * visibility callback that triggers further drains; a 60-second timer also drains. Two single-slot
 * semaphores stop merge and drain from overlapping with themselves, and the disposed flag lets
 * in-flight work end quietly once those semaphores are gone. Reads come from the API when signed
 * in and are rebuilt from the local store otherwise.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public sealed class ReadingProgressService : IReadingProgressService, IDisposable
{
    private readonly IAuthState _authState;
    private readonly IGarreLorApiClient _api;
    private readonly IAnonymousReadingProgressStore _localStore;
    private readonly IPendingProgressWriteQueue _pendingQueue;
    private readonly IJSRuntime _jsRuntime;
    private readonly ILogger<ReadingProgressService> _logger;
    /// <summary>
    /// Becomes true once the anonymous store has been uploaded or found empty, and is reset on
    /// sign-out so that a later sign-in merges any anonymous progress made in between; while it
    /// stays false, every sign-in event retries the merge.
    /// </summary>
    private bool _mergeAttempted;
    /// <summary>
    /// One slot, so the constructor's initialisation and an auth event cannot merge at the same
    /// time; the second caller waits and then sees _mergeAttempted already set.
    /// </summary>
    private readonly SemaphoreSlim _mergeLock = new(1, 1);
    /// <summary>
    /// One slot; report, timer and visibility drains take it with a zero timeout and skip if a
    /// drain is already running, while TriggerSyncAsync waits for it.
    /// </summary>
    private readonly SemaphoreSlim _drainLock = new(1, 1);

    /// <summary>
    /// First fires one interval after construction and then every interval; each tick does nothing
    /// unless signed in with a non-empty outbox.
    /// </summary>
    private readonly Timer _backgroundDrainTimer;
    private static readonly TimeSpan BackgroundDrainInterval = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Held so the reference handed to JavaScript can be disposed on unbind; _visibilityBound stops
    /// a second bind while one is active.
    /// </summary>
    private DotNetObjectReference<ReadingProgressService>? _jsSelfRef;
    private bool _visibilityBound;

    /// <summary>
    /// Volatile because timer callbacks and async continuations read it while Dispose sets it.
    /// </summary>
    private volatile bool _disposed;

    public ReadingProgressService(
        IAuthState authState,
        IGarreLorApiClient api,
        IAnonymousReadingProgressStore localStore,
        IPendingProgressWriteQueue pendingQueue,
        IJSRuntime jsRuntime,
        ILogger<ReadingProgressService> logger)
    {
        _authState = authState;
        _api = api;
        _localStore = localStore;
        _pendingQueue = pendingQueue;
        _jsRuntime = jsRuntime;
        _logger = logger;

        // Removed again in Dispose.
        _authState.OnAuthChanged += HandleAuthChanged;

        _backgroundDrainTimer = new Timer(
            OnBackgroundDrainTick,
            state: null,
            dueTime: BackgroundDrainInterval,
            period: BackgroundDrainInterval);

        // A session that is already signed in at construction raises no auth event, so
        // initialisation starts here; it is fire-and-forget because a constructor cannot await.
        if (_authState.IsLoggedIn)
        {
            FireAndForget(InitialiseForSignedInAsync(), "signed-in initialisation");
        }
    }

    private async Task InitialiseForSignedInAsync()
    {
        try
        {
            // The count is only logged; if the probe throws, merge and drain still run.
            var pending = await _pendingQueue.CountAsync();
            if (pending > 0)
            {
                _logger.LogInformation(
                    "Reading-progress outbox carries {Count} pending write(s) from a previous session — scheduling a drain",
                    pending);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Reading-progress outbox count probe threw on startup");
        }

        // The same three steps, in the same order, as the sign-in branch of HandleAuthChanged.
        await TryMergeAsync();

        await DrainPendingQueueAsync();

        await TryBindVisibilityAsync();
    }

    public event Action? OnChanged;

    public async Task ReportAsync(
        int storyId,
        int percent,
        bool isCompleted,
        int? page = null,
        int? chapterId = null,
        int? characterOffset = null)
    {
        // Non-positive ids are dropped silently and OnChanged is not raised.
        if (storyId <= 0)
        {
            return;
        }

        if (_authState.IsLoggedIn)
        {
            // The entry is persisted before any upload is tried; this call is not guarded, so an
            // enqueue failure reaches the caller and skips OnChanged.
            await _pendingQueue.EnqueueAsync(storyId, percent, isCompleted, page, chapterId, characterOffset);

            // Not awaited; if another drain holds the lock this returns at once, and the new entry
            // waits for the next timer tick, visibility change or report.
            FireAndForget(DrainPendingQueueAsync(), "queue drain after report");
        }
        else
        {
            try
            {
                // Failures here are only logged, and OnChanged still fires below.
                await _localStore.SetAsync(storyId, percent, isCompleted, page, chapterId, characterOffset);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Anonymous reading-progress write failed for storyId={StoryId}", storyId);
            }
        }

        // Raised once the write is queued or stored locally, before any server upload has
        // finished.
        OnChanged?.Invoke();
    }

    public async Task ReportListeningAsync(
        int storyId,
        int audioPercent,
        bool isAudioCompleted,
        int? chapterId = null,
        double? positionSeconds = null)
    {
        // Same id rule as ReportAsync.
        if (storyId <= 0)
        {
            return;
        }

        if (_authState.IsLoggedIn)
        {
            // Listening writes share the outbox with reading writes and go up through the same
            // merge call.
            await _pendingQueue.EnqueueListeningAsync(storyId, audioPercent, isAudioCompleted, chapterId, positionSeconds);
            FireAndForget(DrainPendingQueueAsync(), "queue drain after listening report");
        }
        else
        {
            try
            {
                await _localStore.SetListeningAsync(storyId, audioPercent, isAudioCompleted, chapterId, positionSeconds);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Anonymous listening-progress write failed for storyId={StoryId}", storyId);
            }
        }
        OnChanged?.Invoke();
    }

    private async Task DrainPendingQueueAsync(bool waitForLock = false)
    {
        // With waitForLock false the timeout is zero, so WaitAsync returns false immediately when
        // the lock is held; TryAcquireAsync also returns false after disposal.
        if (!await TryAcquireAsync(_drainLock, waitForLock ? Timeout.InfiniteTimeSpan : TimeSpan.Zero, "queue drain"))
        {
            return;
        }

        try
        {
            // Only this snapshot is later passed to RemoveSettledAsync, so entries enqueued while
            // the request is in flight are not part of it.
            var snapshot = await _pendingQueue.SnapshotAsync();
            if (snapshot.Count == 0)
            {
                return;
            }

            // Checked after the snapshot; the entries stay queued.
            if (!_authState.IsLoggedIn)
            {
                _logger.LogDebug(
                    "Reading-progress queue drain skipped — caller is not signed in. {Count} entries retained for next sign-in.",
                    snapshot.Count);
                return;
            }

            // Each queued entry maps field for field into the merge DTO, with reading and
            // listening values side by side.
            var payload = snapshot
                .Select(e => new MergeReadingProgressEntryDto(
                    e.StoryId,
                    e.PercentComplete,
                    e.IsCompleted,
                    e.Page,
                    e.ChapterId,
                    e.CharacterOffset,
                    e.AudioPercentComplete,
                    e.IsAudioCompleted,
                    e.ListeningChapterId,
                    e.ListeningPositionSeconds))
                .ToList();

            int? result;
            try
            {
                _ = _authState.IsLoggedIn;
                // A thrown exception and a null result both leave the queue untouched for the next
                // drain.
                result = await _api.MergeReadingProgressAsync(payload);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex,
                    "Reading-progress queue drain threw for {Count} entries — retained for retry",
                    snapshot.Count);
                return;
            }

            // For example, a three-entry snapshot with a non-null result passes those three
            // entries to RemoveSettledAsync.
            if (result is not null)
            {
                await _pendingQueue.RemoveSettledAsync(snapshot);
                _logger.LogDebug(
                    "Reading-progress queue drained {Count} entries",
                    snapshot.Count);
            }
            else
            {
                _logger.LogWarning(
                    "Reading-progress queue drain returned null for {Count} entries — retained for retry",
                    snapshot.Count);
            }
        }
        finally
        {
            // Dispose can run while the upload is awaited, making Release throw; that case is
            // swallowed.
            try { _drainLock.Release(); }
            catch (ObjectDisposedException) { /* disposed mid-flight */ }
        }
    }

    public async Task<MyStoryReadingProgressDto?> GetForStoryAsync(int storyId)
    {
        if (storyId <= 0)
        {
            return null;
        }

        // Signed-in reads go straight to the API with no local fallback.
        if (_authState.IsLoggedIn)
        {
            return await _api.GetMyReadingProgressAsync(storyId);
        }

        // The whole store is loaded and then looked up by id.
        var all = await _localStore.GetAllAsync();
        if (!all.TryGetValue(storyId, out var entry))
        {
            return null;
        }

        // The completion times are the last read or listened time when the matching completed flag
        // is set, and null otherwise.
        return new MyStoryReadingProgressDto(
            entry.StoryId,
            entry.PercentComplete,
            entry.IsCompleted,
            entry.LastReadAt,
            entry.IsCompleted ? entry.LastReadAt : null,
            entry.LastReadPage,
            entry.LastReadChapterId,
            entry.LastReadCharacterOffset,
            entry.AudioPercentComplete,
            entry.IsAudioCompleted,
            entry.IsAudioCompleted ? entry.LastListenedAt : null,
            entry.LastListenedAt,
            entry.LastListenedChapterId,
            entry.LastListenedPositionSeconds);
    }

    public async Task<IReadOnlyList<StoryWithProgressDto>> GetAllForHomeAsync(
        IReadOnlyList<StoryDto> availableStories)
    {
        // Signed-in rows are returned in the order the API gives, unlike GetAllForLibraryAsync,
        // which reorders them.
        if (_authState.IsLoggedIn)
        {
            var rows = await _api.GetAllMyReadingProgressAsync();
            _logger.LogInformation(
                "GetAllForHomeAsync(signed-in) returned {Count} rows",
                rows.Count);
            return rows;
        }

        var all = await _localStore.GetAllAsync();
        _logger.LogDebug(
            "GetAllForHomeAsync(anonymous) localStore has {Count} entries",
            all.Count);
        if (all.Count == 0)
        {
            return Array.Empty<StoryWithProgressDto>();
        }

        // ToDictionary throws ArgumentException if two available stories share an Id.
        var storyById = availableStories.ToDictionary(s => s.Id);
        // Entries whose story is not in availableStories are dropped, and the rest are ordered by
        // last read time alone, so listening activity does not move a story up here.
        return all.Values
            .Where(entry => storyById.ContainsKey(entry.StoryId))
            .OrderByDescending(entry => entry.LastReadAt)
            .Select(entry =>
            {
                var story = storyById[entry.StoryId];
                return new StoryWithProgressDto(
                    story,
                    entry.PercentComplete,
                    entry.IsCompleted,
                    entry.LastReadAt,
                    entry.IsCompleted ? entry.LastReadAt : null,
                    LastReadPage: null,
                    LastReadChapterId: entry.LastReadChapterId,
                    LastReadCharacterOffset: entry.LastReadCharacterOffset,
                    AudioPercentComplete: entry.AudioPercentComplete,
                    IsAudioCompleted: entry.IsAudioCompleted,
                    AudioCompletedAt: entry.IsAudioCompleted ? entry.LastListenedAt : null,
                    LastListenedAt: entry.LastListenedAt,
                    LastListenedChapterId: entry.LastListenedChapterId,
                    LastListenedPositionSeconds: entry.LastListenedPositionSeconds);
            })
            .ToList();
    }

    public async Task<IReadOnlyList<StoryWithProgressDto>> GetAllForLibraryAsync()
    {
        if (_authState.IsLoggedIn)
        {
            var rows = await _api.GetAllMyReadingProgressAsync();
            _logger.LogInformation(
                "GetAllForLibraryAsync(signed-in) returned {Count} rows",
                rows.Count);
            // Order puts the later of the read and listened times first; for example, a story read
            // at 09:00 and listened to at 10:00 sorts as 10:00.
            return Order(rows);
        }

        var all = await _localStore.GetAllAsync();
        _logger.LogDebug(
            "GetAllForLibraryAsync(anonymous) localStore has {Count} entries",
            all.Count);
        if (all.Count == 0)
        {
            return Array.Empty<StoryWithProgressDto>();
        }

        // Sorted by the later of the read and listened times before the fetch, so the output order
        // follows local activity whatever order the API returns stories in.
        var entries = all.Values.OrderByDescending(LastTouched).ToList();
        // Story details come from the API even for anonymous users, since the local store holds
        // only progress.
        var stories = await _api.GetStoriesByIdsAsync(entries.Select(e => e.StoryId).ToList());
        if (stories.Count == 0)
        {
            return Array.Empty<StoryWithProgressDto>();
        }

        var storyById = stories.ToDictionary(s => s.Id);
        // Entries whose story the API did not return are dropped.
        return entries
            .Where(entry => storyById.ContainsKey(entry.StoryId))
            .Select(entry =>
            {
                var story = storyById[entry.StoryId];
                return new StoryWithProgressDto(
                    story,
                    entry.PercentComplete,
                    entry.IsCompleted,
                    entry.LastReadAt,
                    entry.IsCompleted ? entry.LastReadAt : null,
                    entry.LastReadPage,
                    entry.LastReadChapterId,
                    entry.LastReadCharacterOffset,
                    entry.AudioPercentComplete,
                    entry.IsAudioCompleted,
                    entry.IsAudioCompleted ? entry.LastListenedAt : null,
                    entry.LastListenedAt,
                    entry.LastListenedChapterId,
                    entry.LastListenedPositionSeconds);
            })
            .ToList();
    }

    /// <summary>Most-recently-touched instant across reading and listening.</summary>
    private static DateTime LastTouched(AnonymousReadingProgressEntry entry) =>
        entry.LastListenedAt is { } listened && listened > entry.LastReadAt
            ? listened
            : entry.LastReadAt;

    /// <summary>Orders by most-recently-touched — listening counts as a touch.</summary>
    private static IReadOnlyList<StoryWithProgressDto> Order(IReadOnlyList<StoryWithProgressDto> rows) =>
        rows.OrderByDescending(r => r.LastListenedAt is { } listened && listened > r.LastReadAt
            ? listened
            : r.LastReadAt).ToList();

    /// <summary>
    /// Async void because the event is a plain Action; the sign-in branch repeats the constructor's
    /// initialisation sequence.
    /// </summary>
    private async void HandleAuthChanged()
    {
        if (_authState.IsLoggedIn)
        {
            await TryMergeAsync();
            await DrainPendingQueueAsync();
            await TryBindVisibilityAsync();
        }
        else
        {
            // Reset so that the next sign-in uploads whatever anonymous progress builds up
            // meanwhile.
            _mergeAttempted = false;
            await TryUnbindVisibilityAsync();

            // Clearing the outbox means entries queued under this account are not uploaded by a
            // later session.
            try { await _pendingQueue.ClearAsync(); }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Reading-progress queue clear on sign-out threw (non-fatal)");
            }
        }

        // Raised after either branch so views re-read progress from the new source.
        OnChanged?.Invoke();
    }

    private async Task TryMergeAsync()
    {
        // A quick exit without the lock; the check is repeated after the lock is taken, because
        // another caller may have finished the merge while this one waited.
        if (_mergeAttempted)
        {
            return;
        }

        if (!await TryAcquireAsync(_mergeLock, Timeout.InfiniteTimeSpan, "anonymous merge"))
        {
            return;
        }
        try
        {
            if (_mergeAttempted)
            {
                return;
            }

            var all = await _localStore.GetAllAsync();
            if (all.Count == 0)
            {
                // An empty store counts as merged without any API call.
                _mergeAttempted = true;
                return;
            }

            var payload = all.Values
                .Select(e => new MergeReadingProgressEntryDto(
                    e.StoryId,
                    e.PercentComplete,
                    e.IsCompleted,
                    e.LastReadPage,
                    e.LastReadChapterId,
                    e.LastReadCharacterOffset,
                    // Listening values are only sent for entries that were actually listened to.
                    e.LastListenedAt is null ? null : e.AudioPercentComplete,
                    e.LastListenedAt is null ? null : e.IsAudioCompleted,
                    e.LastListenedChapterId,
                    e.LastListenedPositionSeconds))
                .ToList();

            _ = _authState.IsLoggedIn;

            // On success the local store is cleared before the flag is set; a null result leaves
            // both as they are, so the next sign-in event tries again.
            var result = await _api.MergeReadingProgressAsync(payload);
            if (result is not null)
            {
                await _localStore.ClearAsync();
                _mergeAttempted = true;
                _logger.LogInformation(
                    "Anonymous reading-progress merge succeeded: {Count} entries uploaded",
                    payload.Count);
            }
            else
            {
                _logger.LogWarning(
                    "Anonymous reading-progress merge returned null for {Count} entries — leaving localStorage intact for retry",
                    payload.Count);
            }
        }
        catch (Exception ex)
        {
            // The flag also stays false here, and the local entries remain.
            _logger.LogWarning(ex,
                "Anonymous reading-progress merge threw — localStorage preserved, will retry on next sign-in event");
        }
        finally
        {
            try { _mergeLock.Release(); }
            catch (ObjectDisposedException) { /* disposed mid-flight */ }
        }
    }

    private void OnBackgroundDrainTick(object? state)
    {
        // The timer callback is synchronous, so the drain runs detached and its faults are only
        // logged.
        FireAndForget(RunBackgroundDrainAsync(), "background drain tick");
    }

    private async Task RunBackgroundDrainAsync()
    {
        if (!_authState.IsLoggedIn)
        {
            return;
        }

        try
        {
            // Counting first avoids taking the drain lock and a snapshot when nothing is pending.
            var count = await _pendingQueue.CountAsync();
            if (count == 0)
            {
                return;
            }

            _logger.LogDebug(
                "Background drain tick — attempting to flush {Count} pending writes",
                count);
            // Uses the zero-timeout lock, so a tick that overlaps a report-triggered drain does
            // nothing.
            await DrainPendingQueueAsync();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Background drain tick threw");
        }
    }

    private async Task TryBindVisibilityAsync()
    {
        if (_visibilityBound)
        {
            return;
        }

        try
        {
            // The flag is set only after the JavaScript call succeeds; on any caught failure it
            // stays false, so the next sign-in tries to bind again.
            _jsSelfRef = DotNetObjectReference.Create(this);
            await _jsRuntime.InvokeVoidAsync(
                "garreLorPendingProgress.bindVisibility", _jsSelfRef);
            _visibilityBound = true;
        }
        catch (InvalidOperationException) { /* prerender */ }
        catch (JSDisconnectedException) { /* circuit closed */ }
        catch (JSException ex)
        {
            _logger.LogDebug(ex, "Reading-progress visibility bind failed");
        }
    }

    private async Task TryUnbindVisibilityAsync()
    {
        if (!_visibilityBound)
        {
            return;
        }

        // The finally block resets the flag and drops the reference even when the JavaScript call
        // fails or the circuit has gone.
        try
        {
            await _jsRuntime.InvokeVoidAsync("garreLorPendingProgress.unbindVisibility");
        }
        catch { /* best-effort */ }
        finally
        {
            _visibilityBound = false;
            _jsSelfRef?.Dispose();
            _jsSelfRef = null;
        }
    }

    /// <summary>
    /// Called from JavaScript when page visibility changes; the drain uses the zero-timeout lock,
    /// so it is skipped while another drain runs.
    /// </summary>
    [JSInvokable]
    public Task OnVisibilityChangedAsync() =>
        JsCallbackGuard.RunAsync(
            _logger, nameof(OnVisibilityChangedAsync), () => DrainPendingQueueAsync());

    /// <summary>
    /// Number of progress writes still waiting to be synced; zero when not signed in.
    /// </summary>
    public async Task<int> GetPendingSyncCountAsync()
    {
        // Signed-out callers get 0 without the queue being read.
        if (!_authState.IsLoggedIn)
        {
            return 0;
        }
        try { return await _pendingQueue.CountAsync(); }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "GetPendingSyncCountAsync threw — reporting 0");
            return 0;
        }
    }

    /// <summary>
    /// Triggers a manual sync and reports the pending count before and after it.
    /// Unlike the background callers, this waits for the drain lock.
    /// </summary>
    public async Task<ReadingProgressSyncResult> TriggerSyncAsync()
    {
        // Signed-out callers get (0, 0) and no OnChanged.
        if (!_authState.IsLoggedIn)
        {
            return new ReadingProgressSyncResult(0, 0);
        }

        // Exceptions from either count call are not caught and reach the caller.
        var before = await _pendingQueue.CountAsync();
        var sub = _authState.CurrentUser?.Sub ?? "(unknown)";
        _logger.LogInformation(
            "Profile sync requested chars={EntryCount} sub={Sub}",
            before,
            sub);
        var sw = Stopwatch.StartNew();

        try
        {
            // Waiting means a running background drain finishes first, and this drain then
            // snapshots whatever is still queued.
            await DrainPendingQueueAsync(waitForLock: true);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Profile sync transport failed");
        }

        sw.Stop();
        var after = await _pendingQueue.CountAsync();
        // For example, 5 before and 2 after gives 3; it can be negative if more writes arrive
        // during the drain than are settled.
        var merged = before - after;
        _logger.LogInformation(
            "Profile sync completed merged={Merged} latency={LatencyMs}ms",
            merged,
            sw.ElapsedMilliseconds);

        OnChanged?.Invoke();
        return new ReadingProgressSyncResult(before, after);
    }

    /// <summary>
    /// Acquires a semaphore, swallowing ObjectDisposedException as a graceful
    /// shutdown signal. Returns false when the semaphore is disposed (or
    /// becomes disposed) before the lock is taken.
    /// </summary>
    private async Task<bool> TryAcquireAsync(SemaphoreSlim gate, TimeSpan timeout, string operation)
    {
        // Checked first so that no wait starts on a semaphore that Dispose has already released.
        if (_disposed)
        {
            _logger.LogDebug(
                "Reading-progress {Operation} skipped — the service was disposed before the lock was taken (circuit ended).",
                operation);
            return false;
        }

        try
        {
            // With a finite timeout WaitAsync returns false when it expires; with the infinite
            // timeout it returns only true, or throws once disposed.
            return await gate.WaitAsync(timeout);
        }
        catch (ObjectDisposedException)
        {
            // Waiting on an already-disposed semaphore throws; treat that as graceful shutdown.
            _logger.LogDebug(
                "Reading-progress {Operation} skipped — the service was disposed while the lock was being taken (circuit ended).",
                operation);
            return false;
        }
    }

    private void FireAndForget(Task task, string operation)
    {
        // The continuation runs only on fault and logs the exception at debug level; the logger
        // and name travel as state so the static lambda captures nothing.
        _ = task.ContinueWith(
            static (t, state) =>
            {
                var (logger, name) = ((ILogger<ReadingProgressService>, string))state!;
                logger.LogDebug(t.Exception, "Reading-progress {Operation} faulted on a fire-and-forget path (observed, not rethrown).", name);
            },
            (_logger, operation),
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    public void Dispose()
    {
        // Set first so that new TryAcquireAsync calls give up before the semaphores are disposed
        // below.
        _disposed = true;
        _authState.OnAuthChanged -= HandleAuthChanged;
        _backgroundDrainTimer.Dispose();
        // Not awaited, so the JavaScript unbind may finish after Dispose returns.
        FireAndForget(TryUnbindVisibilityAsync(), "visibility unbind on dispose");
        // Drains or merges still in flight reach Release on a disposed semaphore, which their
        // finally blocks tolerate.
        _mergeLock.Dispose();
        _drainLock.Dispose();
    }
}
