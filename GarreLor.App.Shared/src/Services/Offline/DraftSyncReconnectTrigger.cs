using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Runs a background draft sync whenever connectivity returns or the user signs in. Each pass
/// resolves a scoped <c>IDraftSyncEngine</c> from a fresh service scope.
///
/// <para>Guarded against reentrance because a reconnect can fire again while a previous sync is
/// still pushing.</para>
/// </summary>
public sealed class DraftSyncReconnectTrigger : IDisposable
{
    private readonly IConnectivityState _connectivity;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IDraftSyncStatus _status;
    private readonly IAuthState _authState;
    private readonly ILogger<DraftSyncReconnectTrigger> _logger;

    /// <summary>
    /// 1 while a pass runs, 0 otherwise; only changed through Interlocked so concurrent triggers
    /// cannot both start a pass.
    /// </summary>
    private int _running;
    private bool _started;

    public DraftSyncReconnectTrigger(
        IConnectivityState connectivity,
        IServiceScopeFactory scopeFactory,
        IDraftSyncStatus status,
        IAuthState authState,
        ILogger<DraftSyncReconnectTrigger> logger)
    {
        _connectivity = connectivity;
        _scopeFactory = scopeFactory;
        _status = status;
        _authState = authState;
        _logger = logger;
    }

    /// <summary>Whether a background sync pass is in flight.</summary>
    public bool IsSyncRunning => Volatile.Read(ref _running) == 1;

    /// <summary>Raised after each background sync pass ends (report is null when the pass failed).</summary>
    public event Action<DraftSyncReport?>? SyncCompleted;

    public void Start()
    {
        // Makes Start idempotent so the handlers are attached once; a second attach would request
        // two syncs per event.
        if (_started)
            return;

        _started = true;
        _connectivity.StatusChanged += OnStatusChanged;
        _authState.OnAuthChanged += OnAuthChanged;

        // Covers a user already signed in at startup, since OnAuthChanged only fires on later
        // changes.
        if (_authState.IsLoggedIn)
            RequestSync();
    }

    /// <summary>
    /// Triggers an immediate pass. Returns <c>false</c> when offline or when a pass is already
    /// running.
    /// </summary>
    public bool RequestSync()
    {
        if (!_connectivity.IsOnline)
            return false;
        // Atomically claims the flag; a trigger arriving mid-pass is dropped rather than queued,
        // so changes made during that pass wait for the next trigger.
        if (Interlocked.Exchange(ref _running, 1) == 1)
            return false;

        // Fire-and-forget: RunAsync catches its own exceptions and always resets the flag, so the
        // discarded task cannot fault unobserved.
        _ = RunAsync();
        return true;
    }

    private void OnAuthChanged()
    {
        // Signing in starts a pass; repeats and signing out are cheap no-ops.
        if (_authState.IsLoggedIn)
            RequestSync();
    }

    private void OnStatusChanged()
    {
        if (_connectivity.IsOnline)
            RequestSync();
    }

    private async Task RunAsync()
    {
        DraftSyncReport? completed = null;
        try
        {
            // A fresh async scope per pass gives the scoped engine its own dependencies and
            // disposes them when the pass ends.
            await using var scope = _scopeFactory.CreateAsyncScope();
            var engine = scope.ServiceProvider.GetRequiredService<IDraftSyncEngine>();
            var report = await engine.SyncAllAsync();
            completed = report;
            _status.Record(report);
            if (report.Items.Count > 0)
            {
                _logger.LogInformation(
                    "DraftSync ran: {Count} draft(s), conflicts={Conflicts}, failures={Failures}.",
                    report.Items.Count,
                    report.AnyConflicts,
                    report.AnyFailures);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "DraftSyncReconnectTrigger run failed.");
        }
        finally
        {
            // Always clear the running flag and notify, even if recording the report throws.
            Interlocked.Exchange(ref _running, 0);
            // Runs after the flag is cleared, so a subscriber that calls RequestSync can start the
            // next pass straight away.
            RaiseSyncCompleted(completed);
        }
    }

    private void RaiseSyncCompleted(DraftSyncReport? report)
    {
        try
        {
            // Subscriber exceptions are logged here so they cannot escape the finally block of
            // RunAsync.
            SyncCompleted?.Invoke(report);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "DraftSyncReconnectTrigger SyncCompleted subscriber threw.");
        }
    }

    public void Dispose()
    {
        _connectivity.StatusChanged -= OnStatusChanged;
        _authState.OnAuthChanged -= OnAuthChanged;
    }
}
