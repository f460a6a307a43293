using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// What a publish surface shows for a draft's publish action.
/// </summary>
public enum PublishSyncPhase
{
    /// <summary>The draft is synced (or has no local sync state) — publish normally.</summary>
    Ready,

    /// <summary>A pass is expected to deliver this draft's local edit; waiting for it.</summary>
    Syncing,

    /// <summary>Offline: nothing can settle the draft until connectivity returns.</summary>
    Offline,

    /// <summary>The settling pass did not deliver this draft, or did not report in time. Offer a retry.</summary>
    SyncFailed,

    /// <summary>Delivery produced a conflict or split copy for this draft; the creator must acknowledge it.</summary>
    ConflictCopied,
}

/// <summary>
/// Holds the publish action for a draft that still has an undelivered local edit
/// until that edit has been pushed, instead of letting the creator publish while
/// the save is provisional.
///
/// <para>
/// It piggybacks on <see cref="DraftSyncReconnectTrigger"/> — there is no second
/// sync entry point.
/// </para>
///
/// <para>
/// Every outcome must RESOLVE the block: a pass that leaves the draft queued, a
/// failed store read, or a pass that never reports are settled by a re-check, one
/// automatic retry and a bounded timeout rather than assumed. Ready is never set
/// until the store has been read.
/// </para>
/// </summary>
public sealed class PublishSyncGate : IDisposable
{
    /// <summary>
    /// Default upper bound on how long the gate waits for the settling pass before
    /// offering a retry.
    /// </summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(45);

    /// <summary>
    /// The trigger and connectivity source are optional. Without a trigger, any edit that is not
    /// yet publishable ends in SyncFailed, because nothing can deliver it.
    /// </summary>
    private readonly IOfflineAuthoring _authoring;
    private readonly IOfflineDraftStore _store;
    private readonly DraftSyncReconnectTrigger? _trigger;
    private readonly TimeProvider _time;
    private readonly TimeSpan _timeout;
    private readonly IConnectivityState? _connectivity;
    private readonly Lock _lock = new();

    /// <summary>
    /// Written once in InitializeAsync. Every store read and report match uses this id.
    /// </summary>
    private int _draftId;
    private volatile bool _initialized;
    private volatile bool _disposed;
    /// <summary>
    /// Set once the single automatic retry in ReevaluateAsync has been spent. Only RetryNow resets
    /// it.
    /// </summary>
    private bool _autoRetryUsed;
    /// <summary>
    /// Latched from a sync report and cleared only by AcknowledgeConflictAsync. A later read that
    /// finds no split copy still shows ConflictCopied.
    /// </summary>
    private bool _conflictSeen;
    private PublishSyncPhase _phase = PublishSyncPhase.Ready;
    /// <summary>
    /// Generation counter: each read takes a new number, and a read that finishes after a newer one
    /// has started is discarded, so an older answer cannot overwrite a newer phase.
    /// </summary>
    private int _evaluation;
    private ITimer? _timeoutTimer;

    public PublishSyncGate(
        IOfflineAuthoring authoring,
        IOfflineDraftStore store,
        DraftSyncReconnectTrigger? trigger,
        TimeProvider? timeProvider = null,
        TimeSpan? timeout = null,
        IConnectivityState? connectivity = null)
    {
        _authoring = authoring;
        _store = store;
        _trigger = trigger;
        _time = timeProvider ?? TimeProvider.System;
        _timeout = timeout ?? DefaultTimeout;
        _connectivity = connectivity;
    }

    public PublishSyncPhase Phase { get { lock (_lock) return _phase; } }

    public bool IsBlocked => Phase != PublishSyncPhase.Ready;

    /// <summary>Raised whenever the phase changes, so the host can re-render.</summary>
    public event Action? Changed;

    /// <summary>Starts tracking <paramref name="draftId"/>. Safe to call once per submit page.</summary>
    public async Task InitializeAsync(int draftId, CancellationToken ct = default)
    {
        _draftId = draftId;
        if (_trigger is not null)
        {
            // Handlers are attached before the first read, so a pass that completes during that
            // read still triggers a re-check.
            _trigger.SyncCompleted += OnSyncCompleted;
        }

        if (_connectivity is not null)
        {
            _connectivity.StatusChanged += OnConnectivityChanged;
        }

        _initialized = true;
        // This call also takes a generation, so a reevaluation that starts during the initial read
        // supersedes it.
        var generation = Interlocked.Increment(ref _evaluation);
        var (state, hasSplit) = await ReadAsync(ct).ConfigureAwait(true);
        if (generation != Volatile.Read(ref _evaluation) || _disposed)
        {
            return;
        }

        // Offline is checked after the read but before the publishable test, so while offline even
        // a synced draft shows Offline.
        if (!_authoring.IsOnline)
        {
            // Nothing can settle an offline edit: waiting would only show a countdown.
            SetPhase(PublishSyncPhase.Offline);
            return;
        }

        // A null state means the store keeps no sync record for this draft, and that counts as
        // publishable.
        if (IsPublishable(state))
        {
            SetPhase(hasSplit ? PublishSyncPhase.ConflictCopied : PublishSyncPhase.Ready);
            return;
        }

        if (_trigger?.IsSyncRunning is true)
        {
            // A pass is already delivering this draft's edit; take its outcome.
            BeginWaiting();
        }
        else
        {
            // Nothing in flight owes this submit an answer: ask once rather than
            // leaving the creator waiting on a request that was never made.
            RequestPass();
        }
    }

    /// <summary>Creator-initiated retry after a blocked state. May prompt again.</summary>
    public void RetryNow()
    {
        if (!_initialized || _disposed)
        {
            return;
        }

        lock (_lock)
        {
            // A creator retry restores the one automatic retry, so the next failed pass is retried
            // once more before SyncFailed.
            _autoRetryUsed = false;
        }

        if (!_authoring.IsOnline)
        {
            SetPhase(PublishSyncPhase.Offline);
            return;
        }

        RequestPass();
    }

    /// <summary>
    /// Records that the creator has acknowledged the conflict copy and releases the block.
    /// </summary>
    public async Task AcknowledgeConflictAsync()
    {
        // Only meaningful from ConflictCopied; in any other phase this call does nothing.
        if (Phase != PublishSyncPhase.ConflictCopied)
        {
            return;
        }

        try
        {
            await _store.AcknowledgeSplitAsync(_draftId).ConfigureAwait(true);
        }
        catch
        {
        }

        lock (_lock)
        {
            // Cleared so a later reevaluation does not bring back ConflictCopied from an already
            // acknowledged report.
            _conflictSeen = false;
        }

        SetPhase(PublishSyncPhase.Ready);
    }

    private void RequestPass()
    {
        if (_trigger is null)
        {
            SetPhase(PublishSyncPhase.SyncFailed);
            return;
        }

        // Syncing is set and the timeout armed before the request, so a pass that completes at
        // once still finds the gate waiting.
        BeginWaiting();
        var started = _trigger.RequestSync();
        // A declined request while a pass is running still gets an answer through that pass's
        // completion or the timeout.
        if (!started && !_trigger.IsSyncRunning)
        {
            // The trigger declined and nothing is running: re-check rather than
            // waiting for a pass that will never report.
            _ = ReevaluateAsync();
        }
    }

    private void BeginWaiting()
    {
        SetPhase(PublishSyncPhase.Syncing);
        ArmTimeout();
    }

    private void OnConnectivityChanged()
    {
        if (!_disposed && _initialized)
        {
            _ = ReevaluateAsync();
        }
    }

    private void OnSyncCompleted(DraftSyncReport report)
    {
        // A conflict is matched on both the server-side and the local id, because either side can
        // name this draft in the report.
        if (report is not null && report.Items.Any(i =>
                i.Outcome == DraftSyncOutcome.Conflicted
                    && (i.SourceServerDraftId == _draftId || i.LocalDraftId == _draftId)))
        {
            lock (_lock)
            {
                _conflictSeen = true;
            }
        }

        _ = ReevaluateAsync();
    }

    private async Task ReevaluateAsync()
    {
        if (_disposed)
        {
            return;
        }

        // Same generation guard as InitializeAsync. CancellationToken.None is used because no
        // caller token exists on the event path.
        var generation = Interlocked.Increment(ref _evaluation);
        var (state, hasSplit) = await ReadAsync(CancellationToken.None).ConfigureAwait(true);
        if (generation != Volatile.Read(ref _evaluation) || _disposed)
        {
            return;
        }

        if (!_authoring.IsOnline)
        {
            DisarmTimeout();
            SetPhase(PublishSyncPhase.Offline);
            return;
        }

        if (IsPublishable(state))
        {
            DisarmTimeout();
            bool conflictCopied;
            lock (_lock)
            {
                conflictCopied = _conflictSeen || hasSplit;
            }
            SetPhase(conflictCopied
                ? PublishSyncPhase.ConflictCopied
                : PublishSyncPhase.Ready);
            return;
        }

        if (_trigger is null)
        {
            SetPhase(PublishSyncPhase.SyncFailed);
            return;
        }

        // BeginWaiting re-arms the timer, so each re-check during a long pass restarts the full
        // timeout.
        if (_trigger.IsSyncRunning)
        {
            // A pass is still running: wait for its completion or the bounded
            // timeout instead of judging the draft now.
            BeginWaiting();
            return;
        }

        // The pass that should have settled this draft ended without it: leave
        // nothing running, and give the creator exactly one automatic retry.
        bool retry;
        lock (_lock)
        {
            // Test and set happen under one lock, so two concurrent re-checks cannot both spend
            // the single retry.
            retry = !_autoRetryUsed;
            _autoRetryUsed = true;
        }

        if (retry)
        {
            RequestPass();
            return;
        }

        DisarmTimeout();
        SetPhase(PublishSyncPhase.SyncFailed);
    }

    private async Task<(DraftSyncState? State, bool HasSplit)> ReadAsync(CancellationToken ct)
    {
        // The state is read first and on its own, so a failure reading the split copy cannot turn
        // a failed state read into a publishable one.
        var state = await ReadStateAsync(ct).ConfigureAwait(true);
        try
        {
            // A failed split lookup counts as no split; only the state read can keep the gate
            // blocked.
            var splitId = await _store.GetSplitCopyIdAsync(_draftId, ct).ConfigureAwait(true);
            return (state, splitId is not null);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch
        {
            return (state, false);
        }
    }

    private async Task<DraftSyncState?> ReadStateAsync(CancellationToken ct)
    {
        try
        {
            return await _store.GetSyncStateAsync(_draftId, ct).ConfigureAwait(true);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch
        {
            // A failed read must not unblock publish.
            return DraftSyncState.DirtyLocal;
        }
    }

    /// <summary>
    /// A failed read maps to DirtyLocal, which is not publishable, so read errors keep the gate
    /// blocked.
    /// </summary>
    private static bool IsPublishable(DraftSyncState? state) =>
        state is null or DraftSyncState.Synced;

    private void ArmTimeout()
    {
        lock (_lock)
        {
            // The timer is replaced rather than added to, so only one timeout is ever pending.
            _timeoutTimer?.Dispose();
            // One-shot timer: an infinite period means it fires once, after _timeout (45 seconds
            // by default).
            _timeoutTimer = _time.CreateTimer(
                static state => ((PublishSyncGate)state!).OnTimeout(),
                this,
                _timeout,
                System.Threading.Timeout.InfiniteTimeSpan);
        }
    }

    private void DisarmTimeout()
    {
        lock (_lock)
        {
            _timeoutTimer?.Dispose();
            _timeoutTimer = null;
        }
    }

    private void OnTimeout()
    {
        // Fires only while still Syncing, so a timer that fires after the phase has settled
        // changes nothing.
        if (!_disposed && Phase == PublishSyncPhase.Syncing)
        {
            SetPhase(PublishSyncPhase.SyncFailed);
        }
    }

    private void SetPhase(PublishSyncPhase phase)
    {
        bool changed;
        lock (_lock)
        {
            // The phase is always stored, but Changed is raised only on a real transition, which
            // avoids redundant re-renders.
            changed = _phase != phase;
            _phase = phase;
        }
        if (changed && !_disposed)
        {
            Changed?.Invoke();
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set first, so callbacks already in flight see the flag and stop before raising Changed.
        _disposed = true;
        if (_trigger is not null)
        {
            _trigger.SyncCompleted -= OnSyncCompleted;
        }

        if (_connectivity is not null)
        {
            _connectivity.StatusChanged -= OnConnectivityChanged;
        }

        DisarmTimeout();
        // Clearing Changed drops every host subscriber, so a disposed gate holds no references to
        // the page.
        Changed = null;
    }
}
