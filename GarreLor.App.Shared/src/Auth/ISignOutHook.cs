namespace GarreLor.App.Shared.Auth;

/// <summary>
/// One named step that must happen as part of the user signing out.
/// </summary>
public interface ISignOutHook
{
    /// <summary>A stable, human-readable identifier, used for diagnostics.</summary>
    string Name { get; }

    /// <summary>
    /// Performs this step. May be called more than once over a session — sign-out
    /// can run again after re-sign-in. <b>The caller treats a throw as a
    /// best-effort failure and continues sign-out regardless</b>: it is logged and
    /// the remaining steps still run.
    /// </summary>
    Task OnSignOutAsync(CancellationToken ct = default);
}
