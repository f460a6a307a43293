namespace GarreLor.App.Shared.Pages.Notifications;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

/// <summary>
/// PromoDetail.razor.cs — code-behind for the promo detail page.
/// </summary>
public partial class PromoDetail : ComponentBase
{
    /// <summary>
    /// Gets or sets the dynamic route Id parameter.
    /// </summary>
    [Parameter]
    public int Id { get; set; }

    [Inject] private IStringLocalizer<NotificationsResource> L { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Null until loaded or when missing, which renders the fallback.
    /// </summary>
    private PromotionDto? _promo;

    /// <inheritdoc/>
    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter change, so navigating between promo numbers reuses this page and
        // reloads; a null result leaves _promo null and the page shows the not-found state.
        this._promo = await this.ApiClient.GetPromotionAsync(this.Id);
    }
}
