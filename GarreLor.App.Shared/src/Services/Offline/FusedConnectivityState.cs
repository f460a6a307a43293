using Microsoft.Extensions.Logging;
using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The single answer to "are we online right now" used by every offline
/// decision (<see cref="IConnectivityState"/> contract). It combines the
/// platform's network signal with the API reachability signal; the evaluation
/// rule lives in <see cref="ConnectivityEvaluator"/>. The status starts as
/// <see cref="ConnectivityStatus.Loading"/> and <see cref="StatusChanged"/> is
/// raised only on a real transition.
/// </summary>
public sealed class FusedConnectivityState : IConnectivityState, IDisposable
{
    private readonly IPlatformNetworkSignal _platform;
    private readonly ApiReachabilitySignal _signal;
    private readonly ILogger<FusedConnectivityState> _logger;
    private readonly object _gate = new();
    /// <summary>
    /// Stays Loading until InitializeAsync runs its first Reevaluate; IsOnline is false until then.
    /// </summary>
    private ConnectivityStatus _status = ConnectivityStatus.Loading;
    private bool _initialized;
    private bool _disposed;

    public FusedConnectivityState(
        IPlatformNetworkSignal platform,
        ApiReachabilitySignal signal,
        ILogger<FusedConnectivityState> logger)
    {
        _platform = platform;
        _signal = signal;
        _logger = logger;
    }

    /// <inheritdoc />
    public ConnectivityStatus Status
    {
        get { lock (_gate) return _status; }
    }

    /// <inheritdoc />
    public bool IsOnline => Status == ConnectivityStatus.Online;

    /// <inheritdoc />
    public event Action? StatusChanged;

    /// <inheritdoc />
    public Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            // The flag is set under the lock, so concurrent or repeated calls subscribe only once.
            // After disposal nothing is subscribed.
            if (_initialized || _disposed) return Task.CompletedTask;
            _initialized = true;
        }
        _platform.NetworkChanged += OnPlatformNetworkChanged;
        _signal.Changed += OnSignalChanged;
        // The first evaluation happens after subscribing, so a signal change in between is not
        // lost; at worst the status is evaluated twice.
        Reevaluate();
        return Task.CompletedTask;
    }

    /// <summary>Recomputes the status from the latest inputs and notifies only on a real transition.</summary>
    public void Reevaluate()
    {
        // The inputs are read outside the lock. The evaluation and compare-and-set are done under
        // it, so two racing reevaluations cannot both report the same transition.
        var osReportsNetwork = _platform.HasNetwork;
        var (lastSuccess, lastFailure) = _signal.Snapshot();

        ConnectivityStatus previous;
        ConnectivityStatus next;
        lock (_gate)
        {
            next = ConnectivityEvaluator.Evaluate(osReportsNetwork, lastSuccess, lastFailure);
            // No change means no log and no event, which keeps StatusChanged limited to real
            // transitions.
            if (next == _status) return;
            previous = _status;
            _status = next;
        }

        _logger.LogInformation("Connectivity changed {Previous} -> {Next} (osReportsNetwork={OsReportsNetwork})",
            previous, next, osReportsNetwork);
        // Raised outside the lock so that handlers can read Status without re-entering the gate.
        StatusChanged?.Invoke();
    }

    private void OnPlatformNetworkChanged() => Reevaluate();

    private void OnSignalChanged() => Reevaluate();

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
        }
        // The handlers are detached after the flag is set, so a second Dispose returns early and
        // does not unsubscribe twice.
        _platform.NetworkChanged -= OnPlatformNetworkChanged;
        _signal.Changed -= OnSignalChanged;
    }
}
