using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// Legacy <c>/admin/audit-log</c> route, superseded by
/// <c>/management/audit-log</c>. Immediately redirects to the management
/// audit log filtered to credit entries.
/// </summary>
[Route("/admin/audit-log")]
public class AuditLog : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// replace: true keeps the old address out of browser history, so Back doesn't bounce into this
    /// redirect again.
    /// </summary>
    protected override void OnInitialized()
        => Navigation.NavigateTo("/management/audit-log?category=credit", forceLoad: false, replace: true);
}
