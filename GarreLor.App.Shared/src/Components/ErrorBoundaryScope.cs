namespace GarreLor.App.Shared.Components;

/// <summary>
/// The scope an error boundary covers.
/// </summary>
public enum ErrorBoundaryScope
{
    /// <summary>The whole-app boundary that wraps the page <c>&lt;Router&gt;</c> + shells.</summary>
    App = 0,

    /// <summary>A nested per-page (or per-component-subtree) boundary, not the
    /// <c>Router</c> itself.</summary>
    Page = 1,
}
