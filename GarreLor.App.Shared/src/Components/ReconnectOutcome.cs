namespace GarreLor.App.Shared.Components;

/// <summary>
/// Structured outcome of a reconnect attempt, passed from a platform shell to its
/// reconnect UI.
/// </summary>
public enum ReconnectOutcome
{
    /// <summary>The user was notified.</summary>
    Notified = 0,

    /// <summary>The content was remounted.</summary>
    Remounted = 1,

    /// <summary>The shell recovered from an error state.</summary>
    RecoveredFromError = 2,
}
