using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Pages.Notifications;

/// <summary>
/// Promo link target that redirects to the /notifications center so existing links still resolve.
/// </summary>
[Route("/notifications/news")]
public class NewsPromo : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// replace: true overwrites this history entry, so Back skips the promo URL and does not loop
    /// into the redirect again.
    /// </summary>
    protected override void OnInitialized() => Navigation.NavigateTo("/notifications", forceLoad: false, replace: true);
}
