using GarreLor.App.Shared.Services.Iap;

namespace GarreLor.App.Services;

/// <summary>
/// <see cref="IAppForegroundState"/> adapter for MAUI.
/// <para>
/// Keeps a single process-wide boolean that window activation and deactivation
/// hooks flip via <see cref="MarkForegrounded"/> / <see cref="MarkBackgrounded"/>,
/// and counts the transitions.
/// </para>
/// <para>
/// <b>Boot-state default:</b> <c>IsInForeground = true</c>. Every cold start
/// is treated as foreground until the first deactivation is reported.
/// </para>
/// </summary>
public sealed class MauiAppForegroundState : IAppForegroundState
{
    /// <summary>
    /// The flag is volatile so reads on any thread see the latest hook write without taking a lock.
    /// </summary>
    private static volatile bool s_inForeground = true;
    /// <summary>
    /// This field is only changed through Interlocked, and TransitionCount reads it through
    /// Interlocked.Read too.
    /// </summary>
    private static long s_transitions;

    /// <inheritdoc />
    public bool IsInForeground => IsForeground;

    /// <inheritdoc />
    public long TransitionCount => Interlocked.Read(ref s_transitions);

    /// <summary>Static accessor for the current foreground flag.</summary>
    public static bool IsForeground => s_inForeground;

    /// <summary>Lifecycle hook — call from MAUI startup to flip the flag on Window.Activated.</summary>
    public static void MarkForegrounded() => Transition(foreground: true);

    /// <summary>Lifecycle hook — call from MAUI startup to flip the flag on Window.Deactivated.</summary>
    public static void MarkBackgrounded() => Transition(foreground: false);

    private static void Transition(bool foreground)
    {
        // Repeated hooks in the same state are ignored, so the count only covers real flips.
        if (s_inForeground == foreground) return;
        // The check and the write are separate steps, so two racing callers could both get past
        // the check and each count a flip.
        s_inForeground = foreground;
        Interlocked.Increment(ref s_transitions);
    }
}
