namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Ambient holder for the latest offline-draft upload finding so the UI can
/// surface a persistent, dismissible notice. Thread-safe; <see cref="Changed"/>
/// is raised when the failed count changes, and also when a report with
/// unapplied edits leaves the count unchanged.
/// </summary>
public sealed class DraftSyncStatus : IDraftSyncStatus
{
    private readonly object _gate = new();
    private int _failedCount;

    /// <inheritdoc />
    public int FailedCount { get { lock (_gate) return _failedCount; } }

    /// <inheritdoc />
    public event Action? Changed;

    /// <inheritdoc />
    public void Record(DraftSyncReport report)
    {
        // SetCount only notifies on a real change; an unchanged count still
        // notifies while unapplied edits remain.
        var failed = report.Items.Count(i => i.Outcome == DraftSyncOutcome.Failed);
        // A count that did change has already raised Changed inside SetCount, so the short-circuit
        // keeps the event from firing twice for one report.
        if (!SetCount(failed) && report.AnyUnappliedEdits)
            Changed?.Invoke();
    }

    /// <inheritdoc />
    public void Dismiss() => SetCount(0);

    /// <summary>
    /// Sets the count; returns <c>true</c> when the value actually changed, so
    /// callers notify only on a real transition.
    /// </summary>
    private bool SetCount(int value)
    {
        // Changed is raised outside the lock, so a handler that reads FailedCount or calls Dismiss
        // cannot deadlock on the gate.
        bool changed;
        lock (_gate)
        {
            changed = _failedCount != value;
            _failedCount = value;
        }
        if (changed) Changed?.Invoke();
        return changed;
    }
}
