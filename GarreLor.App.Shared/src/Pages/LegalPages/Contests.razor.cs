using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.LegalPages;

/// <summary>
/// Contest rules page.
/// Displays official contest rules at /legal/contests.
/// </summary>
[Route("/legal/contests")]
public partial class Contests : ComponentBase
{
    /// <summary>
    /// Every title and body on the page is looked up by key through this localizer, so a key
    /// missing from ContestRulesResource shows up as the key text itself rather than failing.
    /// </summary>
    [Inject]
    private IStringLocalizer<ContestRulesResource> L { get; set; } = default!;
}
