using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

/// <summary>
/// Revenue Share legal page at /legal/revenue-share.
/// </summary>
[Route("/legal/revenue-share")]
public partial class RevenueShare : ComponentBase
{
    /// <summary>
    /// Builds the absolute page URL for the share preview tags.
    /// </summary>
    [Inject]
    private IShareUrlService ShareUrls { get; set; } = default!;

    [Inject]
    private IStringLocalizer<RevenueShareResource> L { get; set; } = default!;

    /// <summary>
    /// The fixed month the terms were last revised, not today's; change it together with the text.
    /// The month name follows CurrentUICulture.
    /// </summary>
    private string LastUpdated =>
        L["RevenueShare_LastUpdatedFormat", new DateTime(2026, 5, 1).ToString("MMMM yyyy", System.Globalization.CultureInfo.CurrentUICulture)];
}
