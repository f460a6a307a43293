namespace GarreLor.App.Shared.Services;

/// <summary>
/// No-op widget deep-link service: browser builds have no widget pipeline and degrade gracefully.
/// Native hosts supply a real implementation via DI.
/// </summary>
public sealed class NoOpWidgetDeepLinkService : IWidgetDeepLinkService
{
    public event Action<string>? OnDeepLink
    {
        // Handlers are discarded, so subscribers never receive a deep link.
        add { /* no-op */ }
        remove { /* no-op */ }
    }

    public void RequestNavigation(string route) { /* no-op */ }

    /// <summary>
    /// Always null, because RequestNavigation stores nothing.
    /// </summary>
    public string? ConsumePending() => null;
}
