/*
 * Loads author records from the API page by page into _allAuthors, then narrows them in memory
 * into _filteredAuthors by the AI-content setting and the active genre tab. Initialization builds
 * the tab labels, subscribes to AiFilter changes, restores the saved name order through JS and
 * fetches as many pages as the page query asks for. Search input and name-order changes restart
 * from page one through ReloadFromServerAsync, while LoadMoreAsync appends the next page. Every
 * fetch sends _searchText and CurrentSort, and ApplyFilter rebuilds the visible list after loads,
 * tab switches and AI-filter changes.
 */
#nullable enable

namespace GarreLor.App.Shared.Pages.HomePages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

using GarreLor.Shared.Extensions;




[Route("/authors")]
public partial class Authors : IDisposable
{
    /// <summary>
    /// Tab keys in display order; index 0 is the all-authors tab, which both initialization and the
    /// skeleton reload pick as the default.
    /// </summary>
    private readonly List<string> _tabKeys = new()
    {
        "Authors_TabAll",
        "Authors_TabFantasy",
        "Authors_TabSciFi",
        "Authors_TabRomance",
        "Authors_TabMystery",
        "Authors_TabHorror",
        "Authors_TabThriller",
        "Authors_TabLiterary"
    };

    /// <summary>
    /// _activeTab holds a display label rather than a key, so ApplyFilter maps it back to a key
    /// through _tabToKey.
    /// </summary>
    private List<string> _tabs = new();
    private string _activeTab = string.Empty;

    // Loaded authors list
    private readonly List<AuthorDto> _allAuthors = new();
    /// <summary>
    /// Replaced wholesale by ApplyFilter and never edited in place.
    /// </summary>
    private IReadOnlyList<AuthorDto> _filteredAuthors = Array.Empty<AuthorDto>();

    private bool _isLoading = true;
    private string _searchText = string.Empty;
    /// <summary>
    /// Stays Last until a stored preference is read, and CurrentSort derives the server sort from
    /// it.
    /// </summary>
    private GarreLor.Shared.Authors.AuthorNameOrder _nameOrder = GarreLor.Shared.Authors.AuthorNameOrder.Last;

    // Tab label -> key lookup for source search
    private readonly Dictionary<string, string> _tabToKey = new();

    /// <summary>Number of authors requested per page.</summary>
    private const int PageSize = 24;

    // Upper bound on how many pages a direct deep-link (?page=N) will
    // hydrate. Without a cap a crafted link could force dozens of API
    // round-trips sequentially before first render.
    private const int MaxDeepLinkPages = 50;

    /// <summary>
    /// _currentPage and _totalCount come from the latest response and drive HasMore and the next
    /// page number; _isLoadingMore blocks overlapping load-more calls.
    /// </summary>
    private bool _isLoadingMore;
    private int _currentPage;
    private int _totalCount;
    /// <summary>
    /// Each keystroke cancels and replaces this source, so only input that stays unchanged for the
    /// delay reaches the server.
    /// </summary>
    private CancellationTokenSource? _debounceCts;

    [Parameter, SupplyParameterFromQuery(Name = "page")]
    public string? Page { get; set; }

    /// <summary>
    /// Missing, non-numeric, zero, negative and 1 all give 1, and larger values are clamped: "7"
    /// gives 7 and "500" gives 50.
    /// </summary>
    private static int ParsePageParam(string? raw)
    {
        if (!int.TryParse(raw, out var p) || p <= 1)
        {
            return 1;
        }

        return Math.Min(p, MaxDeepLinkPages);
    }

    [Inject] private GarreLor.Shared.Configuration.IFeatureFlags Flags { get; set; } = null!;

    /// <summary>
    /// The sort is sent with every page request (initial, load-more, reload), so all pages of one
    /// list share an ordering. Last requests ByLastName and First requests ByName.
    /// </summary>
    private GarreLor.Shared.Authors.AuthorSort CurrentSort =>
        _nameOrder == GarreLor.Shared.Authors.AuthorNameOrder.Last
            ? GarreLor.Shared.Authors.AuthorSort.ByLastName
            : GarreLor.Shared.Authors.AuthorSort.ByName;

    /// <summary>
    /// Compares the loaded count with the server total, so 48 loaded of 60 means more exist; the AI
    /// and tab filters act only on _filteredAuthors and don't affect this.
    /// </summary>
    private bool HasMore => _allAuthors.Count < _totalCount;

    /// <summary>
    /// Points past the last loaded page, so /authors?page=3 after two pages.
    /// </summary>
    private string NextPageHref => $"/authors?page={_currentPage + 1}";

    protected override async Task OnInitializedAsync()
    {
        // _tabToKey maps each label back to its key so ApplyFilter can work with keys; if two keys
        // gave the same label, the later key would overwrite the earlier entry.
        _tabs = _tabKeys.Select(k => L[k].Value).ToList();
        foreach (var (key, label) in _tabKeys.Zip(_tabs))
        {
            _tabToKey[label] = key;
        }

        _activeTab = _tabs[0];
        // Dispose removes this handler; otherwise the AiFilter event would keep a reference to the
        // page after it is gone.
        AiFilter.OnChanged += HandleAiFilterChanged;
        await AiFilter.InitializeAsync();

        try
        {
            var saved = await JS.InvokeAsync<string?>("garreLorAuthorsNameOrder.get");
            // Any stored value other than "first", null included, falls back to Last.
            _nameOrder = saved == "first"
                ? GarreLor.Shared.Authors.AuthorNameOrder.First
                : GarreLor.Shared.Authors.AuthorNameOrder.Last;
        }
        catch
        {
            // SSR or JS storage unavailable — keep default.
        }

        _isLoading = true;

        // Hydrate every page the link asks for, page by page, so that search
        // (which runs client-side over _allAuthors) still reaches the full
        // author set after a deep-link to ?page=N. Cap at MaxDeepLinkPages to
        // bound the worst-case round-trip cost.
        var targetPage = ParsePageParam(Page);
        // For ?page=3 this fetches pages 1, 2 and 3 in order, stopping early when a response
        // reports no next page, so _currentPage ends as the last page the server returned.
        for (var p = 1; p <= targetPage; p++)
        {
            var paged = await ApiClient.GetAuthorsPagedAsync(p, PageSize, _searchText, CurrentSort);
            _allAuthors.AddRange(paged.Items);
            _currentPage = paged.Page;
            _totalCount = paged.TotalCount;
            if (!paged.HasNext)
            {
                break;
            }
        }

        ApplyFilter();

        _isLoading = false;
    }

    private async Task LoadMoreAsync()
    {
        // Returns while a load is in flight or once every author the server counted is loaded.
        if (_isLoadingMore || !HasMore)
        {
            return;
        }

        _isLoadingMore = true;
        try
        {
            var paged = await ApiClient.GetAuthorsPagedAsync(_currentPage + 1, PageSize, _searchText, CurrentSort);
            _allAuthors.AddRange(paged.Items);
            _currentPage = paged.Page;
            _totalCount = paged.TotalCount;
            ApplyFilter();

            try
            {
                // Passes the path of the page just loaded, so page 4 gives /authors?page=4.
                await JS.InvokeVoidAsync("garreLorInfiniteScroll.replacePath", NextPageHrefBase(_currentPage));
            }
            catch
            {
                // SSR or JS unavailable.
            }
        }
        finally
        {
            _isLoadingMore = false;
        }
    }

    /// <summary>
    /// Page 1 or lower gives the bare path with no query, and 2 gives /authors?page=2.
    /// </summary>
    private static string NextPageHrefBase(int page) =>
        page > 1 ? $"/authors?page={page}" : "/authors";

    private void SelectTab(string tab)
    {
        // Switching tabs only refilters authors already loaded and makes no server call.
        _activeTab = tab;
        ApplyFilter();
    }

    private async Task OnSearchInput(ChangeEventArgs e)
    {
        // Stored right away, so any fetch that starts afterwards uses the new text even if this
        // call's delay is cancelled.
        _searchText = e.Value?.ToString() ?? string.Empty;

        _debounceCts?.Cancel();
        _debounceCts = new CancellationTokenSource();
        var cts = _debounceCts.Token;

        try
        {
            // A newer keystroke cancels this token, Delay throws TaskCanceledException, and this
            // call ends without reloading.
            await Task.Delay(300, cts);
            // Log only the length, not the search value - keeps PII out of logs.
            Logger.LogInformation(
                "Authors page: search submitted (len={Len}, sort={Sort})",
                _searchText.Trim().Length, CurrentSort);
            await ReloadFromServerAsync(showSkeleton: true);
        }
        catch (TaskCanceledException)
        {
            // Intentional — user kept typing.
        }
    }

    private async Task SetOrderAsync(GarreLor.Shared.Authors.AuthorNameOrder order)
    {
        // Picking the current order returns early and skips a needless reload.
        if (_nameOrder == order)
        {
            return;
        }

        _nameOrder = order;
        Logger.LogInformation("Authors page: name order changed to {Order}", order);

        try
        {
            await JS.InvokeVoidAsync(
                "garreLorAuthorsNameOrder.set",
                order == GarreLor.Shared.Authors.AuthorNameOrder.Last ? "last" : "first");
        }
        catch
        {
            // SSR or JS unavailable — pref will reset on next visit.
        }

        // Restarts at page one because the sort changed, and appending would mix two orderings in
        // one list.
        await ReloadFromServerAsync(showSkeleton: true);
    }

    private async Task ReloadFromServerAsync(bool showSkeleton = true)
    {
        // Clears the list and resets to the first tab before fetching, so old results don't show
        // under the new search or order.
        if (showSkeleton)
        {
            _isLoading = true;
            _allAuthors.Clear();
            _activeTab = _tabs[0];
            StateHasChanged();
        }

        var paged = await ApiClient.GetAuthorsPagedAsync(1, PageSize, _searchText, CurrentSort);

        // Cleared again because the non-skeleton path keeps old items until the response arrives;
        // the reload replaces rather than appends.
        _allAuthors.Clear();
        _allAuthors.AddRange(paged.Items);
        _currentPage = paged.Page;
        _totalCount = paged.TotalCount;
        ApplyFilter();

        _isLoading = false;
        StateHasChanged();
    }

    private void ApplyFilter()
    {
        // AI filter: if HideAiContent is on, only authors with at least 1 non-AI story show
        var visible = AiFilter.HideAiContent
            ? _allAuthors.Where(a => a.NonAiStoryCount > 0).ToList()
            : _allAuthors.ToList();

        // An unknown label falls back to the all-authors key.
        var key = _tabToKey.GetValueOrDefault(_activeTab, "Authors_TabAll");
        if (key == "Authors_TabAll")
        {
            _filteredAuthors = visible;
            return;
        }

        // Built on each call so the role terms follow the current labels; an author matches when
        // Role contains any term, ignoring case, so the Fantasy and SciFi tabs also match
        // "Writer".
        var roleMap = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Authors_TabFantasy"] = new[] { L["Authors_RoleFantasy"].Value, "Writer" },
            ["Authors_TabSciFi"] = new[] { L["Authors_RoleSciFi"].Value, "Writer" },
            ["Authors_TabRomance"] = new[] { L["Authors_RoleRomance"].Value, "Novelist" },
            ["Authors_TabMystery"] = new[] { L["Authors_RoleMystery"].Value },
            ["Authors_TabHorror"] = new[] { L["Authors_RoleHorror"].Value },
            ["Authors_TabThriller"] = new[] { L["Authors_RoleThriller"].Value },
            ["Authors_TabLiterary"] = new[] { L["Authors_RoleLiterary"].Value },
        };

        if (roleMap.TryGetValue(key, out var roles))
        {
            _filteredAuthors = visible
                .Where(a => roles.Any(r => a.Role.Contains(r, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            // A tab with no matches shows every visible author instead of an empty list.
            if (_filteredAuthors.Count == 0)
            {
                _filteredAuthors = visible;
            }
        }
        else
        {
            _filteredAuthors = visible;
        }
    }

    /// <summary>
    /// InvokeAsync runs the refilter and rerender on the component's dispatcher, whichever thread
    /// raises the event; the returned task is discarded.
    /// </summary>
    private void HandleAiFilterChanged() => InvokeAsync(() =>
    {
        ApplyFilter();
        StateHasChanged();
    });

    public void Dispose()
    {
        AiFilter.OnChanged -= HandleAiFilterChanged;
        // Cancelling a pending debounce ends its delay without reloading a disposed page.
        _debounceCts?.Cancel();
        _debounceCts?.Dispose();
    }

    /// <summary>
    /// Unmatched language codes get a fallback symbol.
    /// </summary>
    private static string GetFlag(string lang) => lang switch
    {
        "en" => "🇬🇧",
        "de" => "🇩🇪",
        "fr" => "🇫🇷",
        "es" => "🇪🇸",
        "it" => "🇮🇹",
        "ja" => "🇯🇵",
        _ => "🌐"
    };

    /// <summary>
    /// Unknown codes are shown as the raw code itself.
    /// </summary>
    private string GetLanguageName(string lang) => lang switch
    {
        "en" => L["Authors_LangEnglish"],
        "de" => L["Authors_LangGerman"],
        "fr" => L["Authors_LangFrench"],
        "es" => L["Authors_LangSpanish"],
        "it" => L["Authors_LangItalian"],
        "ja" => L["Authors_LangJapanese"],
        _ => lang
    };

    /// <summary>
    /// A bio over 80 characters is cut to 80, its trailing whitespace trimmed and an ellipsis
    /// appended.
    /// </summary>
    private static string TruncateBio(string bio) =>
        bio.Length > 80 ? bio[..80].TrimEnd() + "…" : bio;

    /// <summary>
    /// Below 1000 prints the plain number; otherwise thousands with one decimal, so 1234 gives
    /// 1.2k, with the separator set by the current culture.
    /// </summary>
    private static string FormatCount(int count) =>
        count < 1000 ? count.ToString() : $"{count / 1000.0:F1}k";
}
