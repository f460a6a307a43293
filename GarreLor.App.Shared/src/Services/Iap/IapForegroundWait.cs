using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Foreground-aware bounded wait for a pending IAP response. The wait runs
/// for the full budget only while the app stays in the foreground. It defers
/// as soon as the foreground probe reports false.
/// </summary>
public static class IapForegroundWait
{
    /// <summary>
    /// Default poll cadence (1 s) while the response is pending.
    /// </summary>
    public static readonly TimeSpan DefaultPollInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Wait up to <paramref name="timeout"/> for either <paramref name="response"/>
    /// to complete or the foreground probe to start returning false.
    /// </summary>
    /// <typeparam name="TResponse">Payload type of the pending response.</typeparam>
    /// <param name="response">Pending response task.</param>
    /// <param name="timeout">Maximum wall-clock budget for the wait.</param>
    /// <param name="isInForeground">
    /// Foreground probe. Treated as <c>true</c> when it throws.
    /// </param>
    /// <param name="delay">Awaitable delay primitive.</param>
    /// <param name="pollInterval">Override the 1-second cadence; null or non-positive uses the default.</param>
    /// <param name="ct">Optional cancellation token forwarded to <paramref name="delay"/>.</param>
    public static async Task<(TResponse? Response, IapWaitOutcome Outcome)>
        WaitAsync<TResponse>(
            Task<TResponse> response,
            TimeSpan timeout,
            Func<bool> isInForeground,
            Func<TimeSpan, CancellationToken, Task> delay,
            TimeSpan? pollInterval = null,
            CancellationToken ct = default)
        where TResponse : class
    {
        // Null arguments throw before the foreground probe runs, so the caller's fault surfaces
        // even when the app is in the background.
        ArgumentNullException.ThrowIfNull(response);
        ArgumentNullException.ThrowIfNull(isInForeground);
        ArgumentNullException.ThrowIfNull(delay);

        // A zero or negative interval would let the loop spin without advancing elapsed, so it is
        // replaced by the 1 s default.
        TimeSpan resolvedInterval = pollInterval ?? DefaultPollInterval;
        if (resolvedInterval <= TimeSpan.Zero)
        {
            resolvedInterval = DefaultPollInterval;
        }

        if (!Probe(isInForeground))
        {
            // Already off-foreground at entry: skip the wait entirely.
            return (null, IapWaitOutcome.Deferred);
        }

        // Elapsed is the sum of the poll intervals, not measured wall time, so a slow delay or
        // probe stretches the real wait past the timeout.
        TimeSpan elapsed = TimeSpan.Zero;
        while (elapsed < timeout)
        {
            // Drain the response task first if it has completed, regardless
            // of subsequent foreground state.
            if (response.IsCanceled)
            {
                return (null, IapWaitOutcome.Deferred);
            }

            if (response.IsCompleted)
            {
                TResponse completed = await response.ConfigureAwait(false);
                return (completed, IapWaitOutcome.Answered);
            }

            TimeSpan remaining = timeout - elapsed;
            // The last slice is clipped to what remains: with a 2.5 s timeout and a 1 s interval
            // the slices run 1 s, 1 s, 0.5 s.
            TimeSpan interval = resolvedInterval < remaining ? resolvedInterval : remaining;

            try
            {
                // Racing the response against the delay returns as soon as the store answers,
                // without waiting out the rest of the interval.
                Task winner = await Task.WhenAny(
                    response,
                    delay(interval, ct)).ConfigureAwait(false);

                if (ReferenceEquals(winner, response))
                {
                    // Awaiting the completed task unwraps its result, and rethrows its fault or
                    // cancellation.
                    TResponse answered = await response.ConfigureAwait(false);
                    return (answered, IapWaitOutcome.Answered);
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled response task or a cancelled delay ends the wait as Deferred, not as
                // a failure.
                return (null, IapWaitOutcome.Deferred);
            }

            elapsed += interval;

            // A delay that ignores the token still ends here on the next check after cancellation.
            if (ct.IsCancellationRequested)
            {
                return (null, IapWaitOutcome.Deferred);
            }

            // Drain-on-poll: the response may have completed during the
            // poll interval even if the WhenAny observed only the delay.
            if (response.IsCanceled)
            {
                return (null, IapWaitOutcome.Deferred);
            }

            if (response.IsCompleted)
            {
                TResponse drained = await response.ConfigureAwait(false);
                return (drained, IapWaitOutcome.Answered);
            }

            // The probe runs only after a full slice, so losing the foreground is noticed at most
            // one interval late.
            if (!Probe(isInForeground))
            {
                return (null, IapWaitOutcome.Deferred);
            }
        }

        // Budget elapsed without a foreground break and without an answer.
        // Final drain catches a response that landed in the last poll so it
        // is reported as Answered, not TimedOut.
        if (response.IsCompleted)
        {
            TResponse answered = await response.ConfigureAwait(false);
            return (answered, IapWaitOutcome.Answered);
        }

        // A zero or negative timeout skips the loop and lands here unless the response has already
        // completed.
        return (null, IapWaitOutcome.TimedOut);
    }

    private static bool Probe(Func<bool> isInForeground)
    {
        try
        {
            // Only the probe is guarded; exceptions from the response or delay are not caught
            // here.
            return isInForeground();
        }
        catch
        {
            // A throwing probe must not break the gate: keep waiting.
            return true;
        }
    }
}
