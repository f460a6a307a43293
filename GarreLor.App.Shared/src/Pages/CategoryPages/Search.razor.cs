/*
 * A search page that queries the API for stories, authors and categories. Typed input is debounced
 * by a one-shot timer, while Enter, a recent-search pick and AI-filter changes search at once.
 * Every path ends in RunSearch, which replaces the results, recomputes the total and clears the
 * busy flag. Logged-in users get their search history loaded after the first render and refreshed
 * after searches that find something. Dispose stops the timer and detaches the filter event
 * subscribed in OnInitializedAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.CategoryPages;

/// <summary>
/// Full-page search with hero, grouped results, recent searches, and empty states.
/// </summary>
public partial class Search : ComponentBase, IDisposable
{
    [Inject] private IStringLocalizer<CategoryResource> L { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IAiContentFilterService AiFilter { get; set; } = default!;
    [Inject] private ICultureService CultureService { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private string _query = string.Empty;
    private SearchResultsDto _searchResults = new(
        Array.Empty<StoryDto>(),
        Array.Empty<AuthorDto>(),
        Array.Empty<CategoryDto>());
    private IReadOnlyList<string> _recentSearches = Array.Empty<string>();
    private bool _isSearching;
    private int _totalResults;
    private ElementReference _inputRef;
    /// <summary>
    /// Holds the pending debounce timer; it is replaced on each keystroke and disposed on clear,
    /// Enter or teardown.
    /// </summary>
    private Timer? _debounceTimer;

    protected override async Task OnInitializedAsync()
    {
        AiFilter.OnChanged += HandleAiFilterChanged;
        await AiFilter.InitializeAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        try
        {
            // The search box is focused once, on the first render, so the user can start typing
            // right away.
            await _inputRef.FocusAsync();
        }
        catch
        {
            // Focus can no-op during Blazor hydration.
        }

        if (AuthState.IsLoggedIn)
        {
            _recentSearches = await ApiClient.GetSearchHistoryAsync();
            // OnAfterRenderAsync does not re-render by itself, so the loaded history would not
            // show without this call.
            StateHasChanged();
        }
    }

    private void HandleInput(ChangeEventArgs e)
    {
        _query = e.Value?.ToString() ?? string.Empty;

        // Disposing the previous timer drops its pending search, so only the last keystroke within
        // 300 ms triggers a query.
        _debounceTimer?.Dispose();

        if (string.IsNullOrWhiteSpace(_query))
        {
            _searchResults = new SearchResultsDto(
                Array.Empty<StoryDto>(),
                Array.Empty<AuthorDto>(),
                Array.Empty<CategoryDto>());
            _totalResults = 0;
            _isSearching = false;
            return;
        }

        _isSearching = true;
        // The callback fires once, after 300 ms, on a thread-pool thread, so InvokeAsync moves the
        // search and re-render onto the component's dispatcher.
        _debounceTimer = new Timer(async _ =>
        {
            await InvokeAsync(async () =>
            {
                await RunSearch();
                StateHasChanged();
            });
        }, null, 300, Timeout.Infinite);
    }

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter" && !string.IsNullOrWhiteSpace(_query))
        {
            // Cancels the pending debounced search so Enter does not cause a second query for the
            // same text.
            _debounceTimer?.Dispose();
            await RunSearch();
        }
    }

    private async Task ApplyRecentSearch(string term)
    {
        _query = term;
        _isSearching = true;
        await RunSearch();
    }

    private void ClearSearch()
    {
        _query = string.Empty;
        _searchResults = new SearchResultsDto(
            Array.Empty<StoryDto>(),
            Array.Empty<AuthorDto>(),
            Array.Empty<CategoryDto>());
        _totalResults = 0;
        _isSearching = false;
        _debounceTimer?.Dispose();
    }

    private async Task ClearHistory()
    {
        await ApiClient.ClearSearchHistoryAsync();
        _recentSearches = Array.Empty<string>();
    }

    private async Task RunSearch()
    {
        if (string.IsNullOrWhiteSpace(_query))
        {
            _searchResults = new SearchResultsDto(
                Array.Empty<StoryDto>(),
                Array.Empty<AuthorDto>(),
                Array.Empty<CategoryDto>());
            _totalResults = 0;
            _isSearching = false;
            return;
        }

        // Keeps the two-letter language prefix, so "en-US" becomes "en"; a culture string shorter
        // than two characters sends null.
        var cultureCode = CultureService.CurrentCulture.Length >= 2
            ? CultureService.CurrentCulture.Substring(0, 2)
            : null;
        bool? excludeAiUploads = AiFilter.HideAiContent ? false : null;

        _searchResults = await ApiClient.SearchAsync(
            _query,
            10,
            default,
            cultureCode,
            excludeAiUploads);
        // For example, 3 stories, 1 author and 0 categories give a total of 4.
        _totalResults = _searchResults.Stories.Count
            + _searchResults.Authors.Count
            + _searchResults.Categories.Count;
        _isSearching = false;

        // History is saved only for logged-in users whose search found results and whose raw query
        // has at least two characters, so "a" is never stored.
        if (AuthState.IsLoggedIn && _totalResults > 0 && _query.Length >= 2)
        {
            _ = ApiClient.AddSearchHistoryAsync(_query.Trim());
            _recentSearches = await ApiClient.GetSearchHistoryAsync();
        }
    }

    private void NavigateToAuthor(string slug, int id)
    {
        // Without a slug, the author's id forms the path, so an empty slug with id 42 goes to
        // /authors/42.
        var target = string.IsNullOrWhiteSpace(slug) ? $"/authors/{id}" : $"/authors/{slug}";
        Navigation.NavigateTo(target);
    }

    private void NavigateToCategory(string slug)
    {
        Navigation.NavigateTo($"/category/{CategorySlugPath.EscapeSegments(slug)}");
    }

    private async void HandleAiFilterChanged()
    {
        // With no query there are no results to refresh, so a filter change does nothing.
        if (string.IsNullOrWhiteSpace(_query))
        {
            return;
        }

        await InvokeAsync(async () =>
        {
            await RunSearch();
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        _debounceTimer?.Dispose();
        // Unsubscribing stops the filter service from calling back into this component after it is
        // gone.
        AiFilter.OnChanged -= HandleAiFilterChanged;
    }
}
