using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Redirect from the legacy Help Center route. <c>/help</c> is the canonical landing page.
/// </summary>
[Route("/profile/help")]
public class HelpCenter : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    protected override void OnInitialized()
    {
        Navigation.NavigateTo("/help", forceLoad: false, replace: true);
    }
}
