/*
 * Declares navigation requests to a route, an OnDeepLink event and a pending route to consume.
 */
namespace GarreLor.App.Shared.Services;

public interface IWidgetDeepLinkService
{
    event Action<string>? OnDeepLink;
    void RequestNavigation(string route);
    string? ConsumePending();
}
