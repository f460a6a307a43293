using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// What the API transport last saw: the time of the last call that reached the API and of the
/// last call that could not. The transport handler records each outcome; <see cref="Changed"/>
/// fires when the verdict flips between reachable and unreachable.
/// </summary>
public sealed class ApiReachabilitySignal(TimeProvider clock)
{
    private readonly object _gate = new();
    private DateTimeOffset? _lastSuccessUtc;
    private DateTimeOffset? _lastFailureUtc;

    public event Action? Changed;

    public void RecordSuccess() => Record(success: true);

    public void RecordFailure() => Record(success: false);

    public (DateTimeOffset? LastSuccessUtc, DateTimeOffset? LastFailureUtc) Snapshot()
    {
        lock (_gate) return (_lastSuccessUtc, _lastFailureUtc);
    }

    private void Record(bool success)
    {
        bool flipped;
        lock (_gate)
        {
            var wasReachable = ConnectivityEvaluator.LastCallReached(_lastSuccessUtc, _lastFailureUtc);
            if (success) _lastSuccessUtc = clock.GetUtcNow();
            else _lastFailureUtc = clock.GetUtcNow();
            flipped = wasReachable != ConnectivityEvaluator.LastCallReached(_lastSuccessUtc, _lastFailureUtc);
        }
        // Raised outside the lock, like the connectivity state it feeds.
        if (flipped) Changed?.Invoke();
    }
}

/// <summary>
/// The connectivity rule: offline when the platform reports no network, or when the latest API
/// call failed to reach the server; online otherwise (including before any call was made).
/// </summary>
public static class ConnectivityEvaluator
{
    public static ConnectivityStatus Evaluate(bool osReportsNetwork, DateTimeOffset? lastSuccess, DateTimeOffset? lastFailure) =>
        osReportsNetwork && LastCallReached(lastSuccess, lastFailure) ? ConnectivityStatus.Online : ConnectivityStatus.Offline;

    /// <summary>True unless the most recent recorded call is a failure.</summary>
    internal static bool LastCallReached(DateTimeOffset? lastSuccess, DateTimeOffset? lastFailure) =>
        lastFailure is not { } failure || (lastSuccess is { } success && success >= failure);
}
