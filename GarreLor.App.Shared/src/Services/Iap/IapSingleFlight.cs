using System;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Coalesces callers onto a single in-flight <see cref="Task"/>, so that
/// overlapping callers share one operation rather than racing two.
/// </summary>
/// <remarks>
/// The caller that starts the operation supplies it; concurrent callers
/// receive the same in-flight task. Once the task settles the slot clears and
/// the next caller starts a fresh operation.
///
/// One <see cref="IapSingleFlight{TResult}"/> owns one operation type; a caller
/// that needs several distinct operations holds several instances.
/// </remarks>
public sealed class IapSingleFlight<TResult>
{
    private readonly object _gate = new();
    private Task<TResult>? _inFlight;

    /// <summary>True while a coalesced operation is in flight.</summary>
    public bool IsRunning
    {
        get
        {
            lock (_gate)
            {
                return _inFlight is not null;
            }
        }
    }

    /// <summary>
    /// Returns the in-flight task when one exists; otherwise starts
    /// <paramref name="operation"/> and makes it the in-flight task for the
    /// duration of its execution.
    /// </summary>
    /// <remarks>
    /// A factory that throws synchronously is reported through the returned
    /// faulted task, not rethrown.
    /// </remarks>
    public Task<TResult> RunAsync(Func<Task<TResult>> operation)
    {
        ArgumentNullException.ThrowIfNull(operation);

        // The factory runs under the lock, so a slow synchronous part of the operation blocks
        // every other caller.
        lock (_gate)
        {
            Task<TResult>? existing = _inFlight;
            if (existing is not null)
            {
                return existing;
            }

            Task<TResult> started;
            try
            {
                // The factory is invoked directly; a lambda that throws reaches the catch below,
                // while an async method's throw lands in its task and is shared.
                started = operation();
            }
            catch (Exception exception)
            {
                // Do not publish a faulted operation: no caller was ever given a
                // task to coalesce onto.
                return Task.FromException<TResult>(exception);
            }

            // Callers receive the AwaitThenClear wrapper, and later joiners receive the raw task.
            // Both settle with the same outcome.
            _inFlight = started;
            return AwaitThenClearAsync(started);
        }
    }

    /// <summary>
    /// Starts the operation only once no operation is in flight, waiting for
    /// any current one to settle first, so the caller always gets the result
    /// of a fresh operation instead of joining an earlier one.
    /// </summary>
    public async Task<TResult> RunAfterInFlightAsync(
        Func<Task<TResult>> operation)
    {
        ArgumentNullException.ThrowIfNull(operation);

        while (true)
        {
            Task<TResult> wait;
            Task<TResult>? started = null;
            lock (_gate)
            {
                if (_inFlight is null)
                {
                    // The monitor is re-entrant, so calling RunAsync while holding the gate does
                    // not deadlock.
                    started = RunAsync(operation);
                }

                wait = started ?? _inFlight!;
            }

            if (started is not null)
            {
                return await started.ConfigureAwait(false);
            }

            try
            {
                // Only the current task is awaited; after it settles the loop checks again,
                // because another caller may have started a new operation.
                await wait.ConfigureAwait(false);
            }
            catch
            {
                // The earlier operation's failure is not this caller's answer.
            }

            // Yielding lets the clearing continuation of the earlier operation release the slot
            // before the next check.
            await Task.Yield();
        }
    }

    private async Task<TResult> AwaitThenClearAsync(Task<TResult> started)
    {
        try
        {
            return await started.ConfigureAwait(false);
        }
        finally
        {
            lock (_gate)
            {
                // The slot is cleared only if it still holds this task, so a newer operation is
                // never dropped by an older one finishing.
                if (ReferenceEquals(_inFlight, started))
                {
                    _inFlight = null;
                }
            }
        }
    }
}
