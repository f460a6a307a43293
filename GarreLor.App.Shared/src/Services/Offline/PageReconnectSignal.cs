namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The page half of the reconnect handshake.
///
/// <para>
/// Only a page that announced a failed load should reload on reconnect — a
/// page that loaded fine must NOT reload just because connectivity toggled.
/// Failures are counted rather than flagged, so several loads can fail at
/// once and each token clears only its own announcement.
/// </para>
/// </summary>
public sealed class PageReconnectSignal
{
    /// <summary>
    /// A count rather than a flag: two loads failing at once give 2, and disposing one token leaves
    /// the page still marked failed at 1.
    /// </summary>
    private int _failedLoads;

    /// <summary>Whether any load on the current page has announced a failure right now.</summary>
    public bool HasFailedLoad => Volatile.Read(ref _failedLoads) > 0;

    /// <summary>Raised when connectivity returns.</summary>
    public event Action? Reconnected;

    /// <summary>
    /// Announces a failed load on the current page. Dispose the returned
    /// token on the same path, in a <c>finally</c>, so a handler that throws
    /// cannot strand the flag.
    /// </summary>
    public IDisposable MarkLoadFailed()
    {
        // Incremented before the token exists, so HasFailedLoad is already true by the time the
        // caller can see the token.
        Interlocked.Increment(ref _failedLoads);
        return new FailedLoadToken(this);
    }

    /// <summary>Raises <see cref="Reconnected"/>.</summary>
    public void RaiseReconnected() => Reconnected?.Invoke();

    /// <summary>
    /// Each token clears only the single announcement that created it.
    /// </summary>
    private sealed class FailedLoadToken(PageReconnectSignal owner) : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            // The exchange makes Dispose idempotent: a second Dispose, even from another thread,
            // finds 1 and cannot decrement past this token's own share.
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                Interlocked.Decrement(ref owner._failedLoads);
            }
        }
    }
}
