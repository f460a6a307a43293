/*
 * Holds the injected help localizer, auth state and API client for a staff help section, along
 * with a nullable field for the staff categories response.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.Help;

public partial class StaffHelpBand : ComponentBase
{
    private StaffCategoriesResponse? _data;

    [Inject] private IStringLocalizer<HelpResource> H { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
}
