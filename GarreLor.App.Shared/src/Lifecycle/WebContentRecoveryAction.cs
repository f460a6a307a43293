namespace GarreLor.App.Shared.Lifecycle;

/// <summary>
/// Adapter-neutral web content recovery action.
/// Platform shells map these values to their native web-view APIs.
/// </summary>
public enum WebContentRecoveryAction
{
    /// <summary>Reload whatever page the Blazor host is currently displaying.</summary>
    ReloadCurrentPage = 0,

    /// <summary>Navigate/reload to the platform's Blazor host start page.</summary>
    LoadStartPage = 1,
}
