/*
 * Routes deep links from IWidgetDeepLinkService into Blazor navigation: a route already pending at
 * first render is navigated once, and later routes arrive through OnDeepLink while subscribed,
 * from OnInitialized until Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Invisible component that listens for deep-link
/// events from <see cref="IWidgetDeepLinkService"/> and navigates the
/// Blazor router accordingly.
/// </summary>
public class DeepLinkHandler : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IWidgetDeepLinkService DeepLink { get; set; } = null!;

    protected override void OnInitialized()
    {
        DeepLink.OnDeepLink += HandleDeepLink;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // The pending route is read only on the first render, so it is navigated once.
        if (!firstRender) return;
        var pending = DeepLink.ConsumePending();
        if (!string.IsNullOrEmpty(pending))
            Navigation.NavigateTo(pending, forceLoad: false);
    }

    private void HandleDeepLink(string route)
    {
        // The returned value is ignored; the event's own route is the one navigated.
        DeepLink.ConsumePending();
        // InvokeAsync runs the navigation on the renderer's synchronization context whichever
        // thread raised the event.
        InvokeAsync(() => Navigation.NavigateTo(route));
    }

    public void Dispose()
    {
        DeepLink.OnDeepLink -= HandleDeepLink;
    }
}
