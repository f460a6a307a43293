/*
 * Code-behind for a Blazor page that shows one published contest found by year and slug. On
 * initialization it fetches the contest through the API client, clears the loading flag, and
 * signals not-found when nothing comes back. Computed properties turn the loaded contest's status,
 * winning criterion and hero image into localized labels and an inline style, each yielding an
 * empty string while no contest is loaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Contests;

public partial class Detail
{
    [Parameter] public int Year { get; set; }
    [Parameter] public string Slug { get; set; } = string.Empty;

    [Inject] private IStringLocalizer<ContestsResource> L { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private ContestDetailDto? _contest;
    private bool _loading = true;

    protected override async Task OnInitializedAsync() => await LoadAsync();

    /// <summary>
    /// Passing false leaves the loading flag as it is, so a reload keeps the current content on
    /// screen instead of showing the skeleton again.
    /// </summary>
    private async Task LoadAsync(bool showSkeleton = true)
    {
        if (showSkeleton) _loading = true;
        _contest = await ApiClient.GetPublishedContestAsync(Year, Slug);
        // The flag is cleared before the not-found check, so the loading state ends even when no
        // contest is returned.
        _loading = false;

        if (_contest == null) Navigation.NotFound();
    }

    private string StatusLabel => _contest?.Status switch
    {
        ContestStatusCode.Running => L["Contests_Status_Running"],
        ContestStatusCode.Upcoming => L["Contests_Status_Upcoming"],
        ContestStatusCode.Finished => L["Contests_Status_Finished"],
        _ => string.Empty,
    };

    private string CriterionText => _contest?.WinningCriterion switch
    {
        WinningCriterionCode.MostLikes => L["Contest_Criterion_MostLikes"],
        WinningCriterionCode.MostViews => L["Contest_Criterion_MostViews"],
        WinningCriterionCode.MostNewFollowers => L["Contest_Criterion_MostFollowers"],
        WinningCriterionCode.MostChaptersRead => L["Contest_Criterion_MostChaptersRead"],
        WinningCriterionCode.Jury => L["Contest_Criterion_Jury"],
        WinningCriterionCode.Hybrid => L["Contest_Criterion_HybridJuryAudience"],
        _ => string.Empty,
    };

    private string HeroBackgroundStyle =>
        !string.IsNullOrEmpty(_contest?.HeroImageUrl)
            ? $"background-image: url('{_contest!.HeroImageUrl}');"
            : string.Empty;

    /// <summary>
    /// A blank name gives "?", a single word gives its first letter, and longer names give the
    /// first letters of the first and last words, so "ana maria lopez" becomes "AL".
    /// </summary>
    private static string InitialsOf(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "?";
        // Removing empty entries keeps repeated spaces from producing empty parts, which would
        // make the one-character slices fail.
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 1
            ? parts[0][..1].ToUpperInvariant()
            : $"{parts[0][..1]}{parts[^1][..1]}".ToUpperInvariant();
    }
}
