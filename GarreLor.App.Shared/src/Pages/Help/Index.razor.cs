/*
 * Runs the help landing page by loading categories and featured articles from the API client when
 * the page starts. A search sends the trimmed query through the same client. The search state is
 * kept in four fields, and ClearSearch resets them together.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.Help;

public partial class Index : ComponentBase
{
    private IReadOnlyList<HelpCategoryDto> _categories = [];
    private IReadOnlyList<HelpArticleDto> _featured = [];
    private string _query = "";
    private string _lastQuery = "";
    private IReadOnlyList<HelpArticleDto>? _searchResults;
    private bool _searchAttempted;

    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IStringLocalizer<HelpResource> H { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Both requests start before either is awaited, so they run at the same time, and the
        // later awaits only read results that WhenAll has already completed.
        var categoriesTask = ApiClient.GetHelpCategoriesAsync();
        var featuredTask = ApiClient.GetFeaturedHelpArticlesAsync();
        await Task.WhenAll(categoriesTask, featuredTask);
        _categories = await categoriesTask;
        _featured = await featuredTask;
    }

    private async Task RunSearch()
    {
        // A query of only spaces, such as "  ", trims to empty and resets the search instead of
        // calling the API.
        _lastQuery = _query.Trim();
        if (string.IsNullOrEmpty(_lastQuery))
        {
            ClearSearch();
            return;
        }
        // This is set before the await, so the attempt is recorded before results arrive.
        _searchAttempted = true;
        _searchResults = await ApiClient.SearchHelpArticlesAsync(_lastQuery);
    }

    private void ClearSearch()
    {
        _query = "";
        _lastQuery = "";
        _searchResults = null;
        _searchAttempted = false;
    }
}
