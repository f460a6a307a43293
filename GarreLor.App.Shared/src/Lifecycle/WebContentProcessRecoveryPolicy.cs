using System;

namespace GarreLor.App.Shared.Lifecycle;

/// <summary>
/// How the app reacts when the platform reports that its web-content rendering process terminated.
/// A one-off termination is left to the platform; repeated terminations ask for the web views to be recreated.
/// </summary>
public enum WebContentRecoveryAction
{
    /// <summary>The termination should be absorbed by the platform's normal recovery.</summary>
    None,

    /// <summary>The process has terminated repeatedly, so the saved web views should be recreated from source.</summary>
    Recreate
}

/// <param name="Action">Whether the platform's normal recovery should handle the termination or the host should request recreation of the saved web views.</param>
/// <param name="TerminationCount">How many web-content process terminations this host has observed.</param>
/// <param name="SinceLastTermination">How long elapsed since the previous observed web-content process termination, or <see langword="null"/> when this is the first.</param>
/// <param name="Deferred">
/// <see langword="true"/> when the platform reported the termination while the app was backgrounded - the decision is then held
/// until the app returns to the foreground. <see langword="false"/> when the report arrived while in the foreground and
/// <see cref="Action"/> applies immediately.
/// </param>
public sealed record WebContentRecoveryDecision(WebContentRecoveryAction Action, int TerminationCount, TimeSpan? SinceLastTermination, bool Deferred);

/// <summary>
/// Decides how to react to a platform-reported web-content process termination.
///
/// A termination that follows the previous one within <see cref="RepeatWindow"/> is treated as the recovery itself
/// failing, and the saved web views are recreated from source instead.
/// </summary>
public sealed class WebContentProcessRecoveryPolicy
{
    /// <summary>
    /// Two terminations less than this interval apart count as repeated.
    /// </summary>
    public static readonly TimeSpan RepeatWindow = TimeSpan.FromSeconds(60);

    private readonly TimeProvider _time;
    private DateTimeOffset? _lastTerminationAt;
    private int _terminationCount;
    /// <summary>
    /// Only the most recent deferred decision is held. A later background termination overwrites
    /// it, and a later foreground termination clears it.
    /// </summary>
    private WebContentRecoveryDecision? _pending;
    private readonly object _gate = new();

    /// <param name="time">The clock.</param>
    public WebContentProcessRecoveryPolicy(TimeProvider time)
    {
        _time = time ?? throw new ArgumentNullException(nameof(time));
    }

    /// <summary>How many web-content process terminations this host has observed since it started.</summary>
    public int TerminationCount
    {
        get
        {
            lock (_gate)
            {
                return _terminationCount;
            }
        }
    }

    /// <summary>
    /// Classify one observed web-content process termination and record it. Thread-safe: the observer may be invoked
    /// on another thread than <see cref="TakePendingRecovery"/>, which runs at foreground time.
    ///
    /// <para>
    /// The <c>RepeatWindow</c> test distinguishes a repeating termination from a one-off crash. A termination reported
    /// while the app is backgrounded is remembered as deferred for <see cref="TakePendingRecovery"/>.
    /// </para>
    /// </summary>
    public WebContentRecoveryDecision RecordTermination(bool appIsInForeground)
    {
        lock (_gate)
        {
            // Elapsed time comes only from the injected TimeProvider, so a fake clock drives the
            // window.
            var now = _time.GetUtcNow();
            // The first termination has no predecessor, so it is never classed as repeated.
            // Example: terminations at 0s and 45s give 45s < 60s, so Recreate. Terminations at 0s
            // and 60s give None, because the test is strictly less-than.
            var sinceLast = _lastTerminationAt.HasValue ? now - _lastTerminationAt.Value : (TimeSpan?)null;
            // The timestamp moves on every termination, repeated or not. So the window runs from
            // the previous termination, and terminations 50s apart each keep asking for Recreate.
            _lastTerminationAt = now;
            _terminationCount++;

            var repeated = sinceLast.HasValue && sinceLast.Value < RepeatWindow;
            var decision = new WebContentRecoveryDecision(
                repeated ? WebContentRecoveryAction.Recreate : WebContentRecoveryAction.None,
                _terminationCount,
                sinceLast,
                !appIsInForeground);
            // Only remember a termination whose conclusion was withheld because the app was backgrounded. One reported
            // while in the foreground has already had its answer; remembering it too, and only consulting the memory
            // on foreground, would replay the same answer.
            _pending = decision.Deferred ? decision : null;
            return decision;
        }
    }

    /// <summary>
    /// Hand over, and clear, a termination whose conclusion <see cref="RecordTermination"/> withheld because it was
    /// reported while the app was backgrounded - or <see langword="null"/> if there is none. The host acts on the
    /// returned decision when the app returns to the foreground.
    /// </summary>
    public WebContentRecoveryDecision? TakePendingRecovery()
    {
        lock (_gate)
        {
            var pending = _pending;
            _pending = null;
            return pending;
        }
    }
}
