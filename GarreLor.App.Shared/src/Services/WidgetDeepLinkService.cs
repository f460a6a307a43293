namespace GarreLor.App.Shared.Services;

/// <summary>
/// In-process pub/sub for widget deep-link requests. Native widget surfaces hand
/// a route to <see cref="RequestNavigation"/>; the app shell subscribes, navigates
/// (or stores the route for the next navigate call after an app-launch race) and
/// then clears via <see cref="ConsumePending"/>.
/// </summary>
public sealed class WidgetDeepLinkService : IWidgetDeepLinkService
{
    private readonly object _gate = new();
    private string? _pendingRoute;

    public event Action<string>? OnDeepLink;

    public void RequestNavigation(string route)
    {
        // Blank routes are dropped before storing, so they neither overwrite a pending route nor
        // notify subscribers.
        if (string.IsNullOrWhiteSpace(route)) return;
        // The route is stored before notifying, so a shell that subscribes late can still pick it
        // up through ConsumePending.
        lock (_gate) { _pendingRoute = route; }
        OnDeepLink?.Invoke(route);
    }

    public string? ConsumePending()
    {
        lock (_gate)
        {
            // Read and clear under the lock so a route is handed out at most once.
            var value = _pendingRoute;
            _pendingRoute = null;
            return value;
        }
    }
}
