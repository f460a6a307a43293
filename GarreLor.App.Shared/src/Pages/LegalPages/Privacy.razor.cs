/*
 * Blazor code-behind for the page routed at /legal/privacy; it only receives injected services.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

[Route("/legal/privacy")]
public partial class Privacy
{
    /// <summary>
    /// The default! only silences nullable warnings, since Blazor sets injected properties before
    /// the component renders.
    /// </summary>
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IStringLocalizer<PrivacyResource> L { get; set; } = default!;
}
