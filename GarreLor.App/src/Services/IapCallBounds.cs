namespace GarreLor.App.Services;

/// <summary>
/// Bounds por-chamada para awaits do BillingClient.
/// </summary>
public static class IapCallBounds
{
    /// <summary>Cap para estabelecer a ligação ao Play.</summary>
    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Cap para calls RPC ao Play que PODEM mostrar o purchase sheet.
    /// </summary>
    public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    /// <summary>Cap para o gate único de compra — tem de ser menor que <see cref="RequestTimeout"/>.</summary>
    public static readonly TimeSpan GateTimeout = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Espera até <paramref name="pending"/> completar, ou <paramref name="timeout"/>, o
    /// que vier primeiro. Em timeout devolve null, e a task pendurada é observada para
    /// que uma falha posterior não fique por observar.
    /// </summary>
    public static async Task<T?> AwaitBoundedAsync<T>(Task<T?> pending, TimeSpan timeout, CancellationToken ct)
        where T : class
    {
        // A null task reads the same as a timeout, so callers only ever handle null.
        if (pending is null) return null;
        if (!pending.IsCompleted)
        {
            // The linked source lets caller cancellation end the delay, and the Cancel below stops
            // the timer once either task wins.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var delay = Task.Delay(timeout, cts.Token);
            var winner = await Task.WhenAny(pending, delay).ConfigureAwait(false);
            cts.Cancel();
            // Losing to the delay covers both the timeout and caller cancellation; either way the
            // result is null.
            if (!ReferenceEquals(winner, pending))
            {
                // The abandoned task keeps running, so its exception is read later instead of
                // surfacing as an unobserved task exception.
                ObserveWhenFaulted(pending);
                return null;
            }
        }

        // Reached when the task was already complete or won the race; a cancelled purchase call
        // also maps to null.
        try { return await pending.ConfigureAwait(false); }
        catch (OperationCanceledException) { return null; }
    }

    /// <summary>Entra no gate em <paramref name="timeout"/>; false em timeout ou teardown.</summary>
    public static async Task<bool> TryEnterAsync(SemaphoreSlim gate, TimeSpan timeout, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(gate);
        // A disposed gate counts as teardown and returns false rather than throwing into the
        // caller.
        try { return await gate.WaitAsync(timeout, ct).ConfigureAwait(false); }
        catch (OperationCanceledException) { return false; }
        catch (ObjectDisposedException) { return false; }
    }

    /// <summary>
    /// Runs only on faulted tasks, and reading Exception marks the fault as observed.
    /// </summary>
    private static void ObserveWhenFaulted(Task pending) =>
        pending.ContinueWith(
            static t => t.Exception,
            CancellationToken.None,
            TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
}
