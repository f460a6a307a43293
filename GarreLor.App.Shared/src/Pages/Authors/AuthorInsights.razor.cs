/*
 * Loads the insights page for one author. Signed-out users go to sign-in and unknown slugs to the
 * author dashboard. Insights and estimated earnings are fetched only when the current user can
 * edit the author, and earnings are keyed by story id so each story row can look up its own
 * amount.
 */
using Microsoft.AspNetCore.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Pages.Authors;

public partial class AuthorInsights
{
    /// <summary>Author URL slug from <c>/authors/{Slug}/insights</c>.</summary>
    [Parameter]
    public string Slug { get; set; } = string.Empty;

    private bool _authorizationChecked;
    private bool _isAllowed;
    private string? _authorName;
    private bool _loading = true;
    private List<AnalyticsAuthorStoryInsightDto> _insights = [];
    private Dictionary<int, long> _storyEarningsByStoryId = [];

    protected override async Task OnParametersSetAsync()
    {
        if (AuthState.CurrentUser is null)
        {
            Navigation.NavigateTo("/signin");
            return;
        }

        var author = await Api.GetAuthorBySlugAsync(Slug);
        if (author is null)
        {
            Navigation.NavigateTo("/author/dashboard");
            return;
        }

        _isAllowed = author.CanEdit;
        _authorName = author.Name;
        _authorizationChecked = true;

        if (!_isAllowed)
        {
            // Clears the spinner so the denied state can render.
            _loading = false;
            return;
        }

        // Set again because this runs on every parameter change.
        _loading = true;
        var insightsResult = await Api.GetAuthorInsightsAsync(author.Id);
        var earnings = await Api.GetAuthorStoryEarningsAsync(author.Id);
        _storyEarningsByStoryId = (earnings ?? [])
            .ToDictionary(e => e.StoryId, e => e.EstimatedAdNetEurCents);
        _insights = [.. (insightsResult ?? [])];
        _loading = false;
    }

    /// <summary>
    /// Truncates to one unit, e.g. 59_999 gives "59s", 90_000 gives "1m", 7_200_000 gives "2h".
    /// </summary>
    private static string FormatDwell(long ms)
        => ms < 60_000 ? $"{ms / 1000}s" : ms < 3_600_000 ? $"{ms / 60_000}m" : $"{ms / 3_600_000}h";

    private string FormatEarningsForStory(int storyId)
    {
        if (!_storyEarningsByStoryId.TryGetValue(storyId, out var cents))
        {
            return "—";
        }

        // Story-level aggregate uses the estimated internal net-ad amount (eur cents).
        var decimalAmount = cents / 100m;
        // Formats with en-US and swaps the symbol, e.g. 12345 cents gives "$123.45", then
        // "€123.45".
        return decimalAmount.ToString("C", System.Globalization.CultureInfo.GetCultureInfo("en-US"))
            .Replace("$", "€");
    }
}
