using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.LegalPages;

/// <summary>
/// Notice page (Impressum).
/// Displays legal notice with company information at /legal/notice.
///
/// Required under German TMG § 5 / EU e-Commerce Directive: service provider,
/// address, email, managing director, VAT ID.
/// </summary>
[Route("/legal/notice")]
public partial class Notice : ComponentBase
{
    /// <summary>
    /// Gives the absolute page URL for the share-preview tags; the path passed in the markup must
    /// stay in step with the route above.
    /// </summary>
    [Inject]
    private IShareUrlService ShareUrls { get; set; } = default!;

    /// <summary>
    /// Supplies all notice text, including the share-preview title, description and image alt text.
    /// </summary>
    [Inject]
    private IStringLocalizer<NoticeResource> L { get; set; } = default!;
}
