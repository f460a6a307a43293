/*
 * Sends this route on to the management audit log, filtered to the revenue category.
 */
using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Pages.Management;

[Route("/management/revenue-share/audit-log")]
public class AuditLog : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Replacing the history entry keeps Back from returning here.
    /// </summary>
    protected override void OnInitialized() =>
        Navigation.NavigateTo("/management/audit-log?category=revenue", forceLoad: false, replace: true);
}
