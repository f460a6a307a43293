using System.Diagnostics;

namespace GarreLor.App.Shared.Auth;

/// <summary>
/// Class-level signal that correlates an OS auth-redirect delivery with the login attempt
/// currently in flight.
/// </summary>
/// <remarks>
/// <para>
/// Static on purpose: the platform code that receives the redirect knows nothing about the
/// ViewModels, and the ViewModels must not hold a reference to platform code. A single static
/// field is the seam where the two meet. At most one attempt is current at a time; a delivery or
/// consumption with no current attempt is counted in <see cref="OrphanedCallbackCount"/>.
/// </para>
/// <para>
/// It carries no credential material: the attempt id is a process-local monotonic counter and the
/// values recorded into an <see cref="AuthLoginAttempt"/> are durations and a URL <b>scheme</b>
/// and <b>host</b> — never the query string.
/// </para>
/// </remarks>
public static class AuthCallbackSignal
{
    private static readonly Lock s_gate = new();

    /// <summary>The attempt awaiting a callback, or <c>null</c> when none is in flight.</summary>
    private static AuthLoginAttempt? s_current;

    /// <summary>Process-local monotonic source of <see cref="AuthLoginAttempt.Id"/>.</summary>
    private static long s_nextId;

    /// <summary>How many callback reports found <b>no</b> in-flight attempt to attach to.</summary>
    private static int s_orphanedCallbacks;

    /// <summary>
    /// Opens a login attempt, making it the one a callback delivery or consumption is matched
    /// against. Replaces any earlier attempt.
    /// </summary>
    /// <param name="transport">What was <i>instrumented</i> — never what ran. Pass
    /// <see cref="AuthCallbackTransports.ForPlatform"/>'s result.</param>
    /// <param name="clock">Injected so the durations are deterministic under test. <c>null</c> →
    /// the system clock.</param>
    /// <returns>The live attempt. Keep the reference to pass to <see cref="End"/>.</returns>
    public static AuthLoginAttempt Begin(AuthCallbackTransport transport, TimeProvider? clock = null)
    {
        lock (s_gate)
        {
            // The id is incremented under the lock, so ids stay unique and rising across threads;
            // the first attempt gets 1.
            return s_current = new AuthLoginAttempt(++s_nextId, transport, clock);
        }
    }

    /// <summary>The attempt currently in flight, or <c>null</c>. A diagnostics seam.</summary>
    public static AuthLoginAttempt? Current
    {
        get
        {
            lock (s_gate)
            {
                // The reference is read under the lock, but the returned attempt may be replaced
                // or ended right after.
                return s_current;
            }
        }
    }

    /// <summary>
    /// Callback deliveries or consumptions that found no in-flight attempt. The counter exists so
    /// the signal is observable rather than silently discarded.
    /// </summary>
    public static int OrphanedCallbackCount
    {
        get
        {
            lock (s_gate)
            {
                return s_orphanedCallbacks;
            }
        }
    }

    /// <summary>
    /// Records that the OS delivered the callback URL to the app. Counted as orphaned when no
    /// attempt is in flight.
    /// </summary>
    /// <param name="scheme">The callback URL's scheme — the app's own, never the query string.</param>
    /// <param name="host">The callback URL's host — the app's own package, never the query string.</param>
    public static void RecordCallbackDelivered(string scheme, string host)
    {
        AuthLoginAttempt? attempt;
        lock (s_gate)
        {
            attempt = s_current;
            if (attempt is null)
            {
                // Counted under the same lock that reads s_current, so a concurrent Begin cannot
                // slip between the check and the count.
                s_orphanedCallbacks++;
                return;
            }
        }

        // Recorded outside the global lock; the attempt has its own lock, so this cannot deadlock
        // with the signal.
        attempt.RecordCallbackDelivered(scheme, host);
    }

    /// <summary>
    /// Records that the auth provider <b>consumed</b> the callback. Counted as orphaned when no
    /// attempt is in flight.
    /// </summary>
    public static void RecordCallbackConsumed()
    {
        AuthLoginAttempt? attempt;
        lock (s_gate)
        {
            attempt = s_current;
            if (attempt is null)
            {
                s_orphanedCallbacks++;
                return;
            }
        }

        attempt.RecordCallbackConsumed();
    }

    /// <summary>
    /// Closes <paramref name="attempt"/> and clears it from <see cref="Current"/>.
    /// </summary>
    /// <remarks>
    /// Ownership-checked: ending an attempt that was already replaced by a newer
    /// <see cref="Begin"/> does NOT clear whatever attempt is current now.
    /// </remarks>
    public static void End(AuthLoginAttempt attempt)
    {
        ArgumentNullException.ThrowIfNull(attempt);

        lock (s_gate)
        {
            // Reference equality keeps a late End from an older attempt from clearing a newer one.
            if (ReferenceEquals(s_current, attempt))
            {
                s_current = null;
            }
        }
    }
}
