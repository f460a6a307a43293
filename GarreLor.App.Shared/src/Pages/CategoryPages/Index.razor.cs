/*
 * Lists stories for a category tree up to four levels deep, reading the selected levels from the
 * route, loading a starting page from the API and appending later pages as the user scrolls.
 * OnInitializedAsync loads the category list once, builds the top tab row and performs the first
 * load. OnParametersSetAsync reloads whenever the route or query state key changes. The
 * _activeLevel fields hold display labels, not slugs, and the Resolve*Slug methods map them back
 * through _categories, so URLs, API calls, meta tags and JSON-LD all derive from those labels. Tab
 * and filter actions change the labels or query values and then navigate, and the resulting
 * parameter change drives the reload.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Helpers;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Ads;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.CategoryPages;

[Route("/category")]
[Route("/category/page/{Page:int}")]
[Route("/category/{Level0Slug}")]
[Route("/category/{Level0Slug}/page/{Page:int}")]
[Route("/category/{Level0Slug}/{Level1Slug}")]
[Route("/category/{Level0Slug}/{Level1Slug}/page/{Page:int}")]
[Route("/category/{Level0Slug}/{Level1Slug}/{Level2Slug}")]
[Route("/category/{Level0Slug}/{Level1Slug}/{Level2Slug}/page/{Page:int}")]
[Route("/category/{Level0Slug}/{Level1Slug}/{Level2Slug}/{Level3Slug}")]
[Route("/category/{Level0Slug}/{Level1Slug}/{Level2Slug}/{Level3Slug}/page/{Page:int}")]
public partial class Index : ComponentBase, IDisposable
{
    /// <summary>
    /// Stories per server page; it also sets the JSON-LD offset, so page 3 starts at (3 - 1) * 24 =
    /// 48.
    /// </summary>
    private const int PageSize = 24;

    // Root category slugs that ship mood-card artwork.
    private static readonly HashSet<string> s_moodArtSlugs =
    [
        "children", "fantasy", "sci-fi", "romance", "romantic-fantasy", "mystery", "horror", "thriller",
        "fan-fiction", "drama", "literary-fiction", "lgbtq", "werewolf", "new-adult", "short-story",
        "teen-fiction", "historical-fiction", "paranormal", "humor", "adventure", "non-fiction", "poetry",
        "klassiker", "western"
    ];

    /// <summary>
    /// Raw route segments. Only ApplyRouteToLevels, the state key and logging read them; every
    /// other slug comes from the resolved labels.
    /// </summary>
    [Parameter] public string? Level0Slug { get; set; }
    [Parameter] public string? Level1Slug { get; set; }
    [Parameter] public string? Level2Slug { get; set; }
    [Parameter] public string? Level3Slug { get; set; }
    /// <summary>
    /// Starting page from the /page/N route; null or any value of 1 or less loads page 1.
    /// </summary>
    [Parameter] public int? Page { get; set; }
    /// <summary>
    /// Non-empty values make the page noindex. The API gets the value parsed by
    /// StorySortOrderExtensions, while the English mode matches it lower-cased in
    /// ApplyClientSortForLanguageMode.
    /// </summary>
    [SupplyParameterFromQuery(Name = "sort")] public string? Sort { get; set; }
    /// <summary>
    /// Forwarded as requireMultipleVersions on the first page and on every appended page.
    /// </summary>
    [SupplyParameterFromQuery(Name = "multipleVersions")] public bool MultipleVersions { get; set; }

    [Inject] private ILogger<Index> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<OfflineResource> LO { get; set; } = null!;
    [Inject] private IStringLocalizer<GeneralResource> LG { get; set; } = null!;
    [Inject] private IStringLocalizer<CategoryResource> L { get; set; } = null!;
    [Inject] private IAiContentFilterService AiFilter { get; set; } = null!;
    [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = null!;
    /// <summary>
    /// Supplies ImportedStoriesIndexable for robots and JSON-LD, and PersonalizedHomeEnabled for
    /// loading top categories.
    /// </summary>
    [Inject] private GarreLor.Shared.Configuration.IFeatureFlags Flags { get; set; } = null!;
    // §108: ISO 639-1 code of the user's current UI culture (en|de).
    private string CurrentLanguage =>
        CultureService.CurrentCulture.Length >= 2
            ? CultureService.CurrentCulture[..2]
            : "en";
    /// <summary>
    /// A culture string shorter than two characters falls back to "en", so it counts as English
    /// here.
    /// </summary>
    private bool IsEnglish => CurrentLanguage == "en";
    // §108: German name when in German and a translation exists; otherwise English.
    private string DisplayName(CategoryDto cat) =>
        IsEnglish || string.IsNullOrWhiteSpace(cat.NameDe) ? cat.Name : cat.NameDe!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IReadingProgressService ReadingProgress { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private ICultureService CultureService { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    // SEO: canonical per-page URL (§20 — no ?page=; ladder via path).
    private string CanonicalPageUrl => ShareUrls.BuildCategoryUrl(ResolveLevel0Slug(), ResolveLevel1Slug(), ResolveLevel2Slug(), ResolveLevel3Slug(), _startPage);

    // SEO: prev/next link tags for pagination discovery, derived from the loaded page range.
    private string? PrevPageUrl
    {
        // The previous link points one page before the first loaded page, so with pages 3..5 on
        // screen it targets page 2. The English mode loads everything as one page and so has no
        // neighbours.
        get
        {
            if (_isAllLanguageMode) return null;
            return _startPage > 1
                ? ShareUrls.BuildCategoryUrl(ResolveLevel0Slug(), ResolveLevel1Slug(), ResolveLevel2Slug(), ResolveLevel3Slug(), _startPage - 1)
                : null;
        }
    }
    /// <summary>
    /// Uses the last appended page. With pages 2..4 loaded out of 6 it targets page 5, and once
    /// _endPage reaches _totalPages there is no next link.
    /// </summary>
    private string? NextPageUrl
    {
        get
        {
            if (_isAllLanguageMode) return null;
            return _endPage < _totalPages
                ? ShareUrls.BuildCategoryUrl(ResolveLevel0Slug(), ResolveLevel1Slug(), ResolveLevel2Slug(), ResolveLevel3Slug(), _endPage + 1)
                : null;
        }
    }

    // §20 bilateral: relative URLs used by the JS infinite-scroll module so it can
    // pushState new history states and IntersectionObserver-triggered "Next →" clicks
    // both stay on /category/X/page/N (no ?page=N leak).
    private string EarlierPageUrl => BuildRelativeCategoryUrl(_startPage - 1);
    /// <summary>
    /// EarlierPageUrl above, with _startPage at 1, asks for page 0, which BuildRelativeCategoryUrl
    /// turns into the base URL.
    /// </summary>
    private string NextPageRelativeUrl => BuildRelativeCategoryUrl(_endPage + 1);
    /// <summary>
    /// Also gates LoadMoreAsync, so the English mode never fetches more pages.
    /// </summary>
    private bool HasMore => !_isAllLanguageMode && _endPage < _totalPages;

    /// <summary>
    /// Flat list of every category at all depths, loaded once in OnInitializedAsync. All
    /// parent/child and label lookups below scan it linearly.
    /// </summary>
    private IReadOnlyList<CategoryDto> _categories = [];
    /// <summary>
    /// One chip row per level. Each row starts with the "All" label; rows for levels 1 to 3 are
    /// rebuilt from the route on each load.
    /// </summary>
    private List<string> _level0Labels = [];
    private List<string> _level1Labels = [];
    private List<string> _level2Labels = [];
    private List<string> _level3Labels = [];
    private List<SortOption> _sortOptions = [];
    /// <summary>
    /// Ordering hints for the root mood grid; empty for guests, when personalisation is off, or
    /// when loading them fails.
    /// </summary>
    private IReadOnlyList<int> _topCategoryIds = [];
    /// <summary>
    /// Root categories with a non-empty subtree, in the order CategoryOrderer returns for the
    /// current language and top ids.
    /// </summary>
    private List<CategoryDto> _rootCategoriesOrdered = [];
    /// <summary>
    /// Localized "All" label, which doubles as the no-selection value for every _activeLevel field.
    /// CategoryDtoSlugByLabel maps it to a null slug.
    /// </summary>
    private string _allLabel = "";
    /// <summary>
    /// Level-0 tab that switches to the English-language listing instead of a category.
    /// </summary>
    private string _englishLabel = "";
    /// <summary>
    /// Active labels are language-dependent display names. Resolve*Slug walks them root-first, so a
    /// label that matches no child of the level above resolves to null, and so does every deeper
    /// level.
    /// </summary>
    private string _activeLevel0 = "";
    private string _activeLevel1 = "";
    private string _activeLevel2 = "";
    private string _activeLevel3 = "";

    /// <summary>
    /// Stories of pages _startPage.._endPage in order; LoadMoreAsync appends to this list in place.
    /// </summary>
    private List<StoryDto> _items = [];
    /// <summary>
    /// Rebuilt wholesale by RefreshProgressAsync after each change to _items, not merged.
    /// </summary>
    private Dictionary<int, StoryWithProgressDto> _progressByStoryId = new();
    private int _totalCount;
    /// <summary>
    /// Together with _endPage this is the contiguous range of loaded pages: _startPage is fixed by
    /// HydrateAndLoadAsync, and _endPage grows in LoadMoreAsync.
    /// </summary>
    private int _startPage = 1;
    private int _endPage = 1;
    private int _totalPages = 1;
    /// <summary>
    /// True while a full reload clears the list; set back to false once the fetch settles.
    /// </summary>
    private bool _isInitialLoad = true;
    /// <summary>
    /// Blocks a second LoadMoreAsync while one is in flight, so the same page is not appended
    /// twice.
    /// </summary>
    private bool _isPagingLoad;
    private bool _isOffline;
    /// <summary>
    /// Set when the English tab is active; it turns off paging links, JSON-LD, the intro and
    /// further loads.
    /// </summary>
    private bool _isAllLanguageMode;
    /// <summary>
    /// Set by ApplyRouteToLevels when a route segment matches no category at its level;
    /// HydrateAndLoadAsync then answers with NotFound.
    /// </summary>
    private bool _routeCategoryUnresolved;
    /// <summary>
    /// OpenFilterSheetAsync only calls ShowAsync when this reference is set.
    /// </summary>
    private FilterSheet? _filterSheetRef;
    /// <summary>
    /// Draft sort and versions choices edited in the filter sheet; they reach the URL only through
    /// ApplyFilterSheet.
    /// </summary>
    private string? _pendingSort;
    private bool _pendingMultipleVersions;

    // SEO indexability (§102): sorted views stay noindex; otherwise the directive depends on the
    // active category's discoverable story counts and whether it is thin in the current language.
    private string CategoryRobotsDirective
    {
        get
        {
            if (!string.IsNullOrEmpty(Sort))
                return "noindex,follow";

            // On the hub there is no active category, so both counts are null and thinness
            // defaults to false.
            return AdEligibility.CategoryRobotsDirectiveForLanguage(
                ActiveCategoryDiscoverableStoryCount,
                ActiveCategoryDiscoverableImportedStoryCount,
                Flags.ImportedStoriesIndexable,
                ActiveCategory?.IsThinIn(CurrentLanguage) ?? false);
        }
    }

    // A category that is thin in any language declares no hreflang alternates.
    private bool EmitCategoryHreflang =>
        ActiveCategory is not { } category || (!category.IsThinInEnglish && !category.IsThinInGerman);

    /// <summary>
    /// Matches the full slug returned by Resolve*Slug, not a route segment, so it is null on the
    /// hub or when the labels resolve to nothing.
    /// </summary>
    private CategoryDto? ActiveCategory
    {
        get
        {
            var slug = ActiveCategorySlug;
            return string.IsNullOrEmpty(slug) ? null : _categories.FirstOrDefault(c => c.Slug == slug);
        }
    }

    /// <summary>
    /// Same lookup as ActiveCategory; null on the hub or when the slug is missing from _categories.
    /// </summary>
    private int? ActiveCategoryDiscoverableStoryCount
    {
        get
        {
            var slug = ActiveCategorySlug;
            return string.IsNullOrEmpty(slug)
                ? null
                : _categories.FirstOrDefault(c => c.Slug == slug)?.DiscoverableStoryCount;
        }
    }

    private int? ActiveCategoryDiscoverableImportedStoryCount
    {
        get
        {
            var slug = ActiveCategorySlug;
            return string.IsNullOrEmpty(slug)
                ? null
                : _categories.FirstOrDefault(c => c.Slug == slug)?.DiscoverableImportedStoryCount;
        }
    }

    private string CategoryMetaTitle
    {
        get
        {
            // Same deepest-first chain as ActiveCategorySlug: the L3 slug if resolved, otherwise
            // L2, then L1, then L0.
            var deepest = ResolveLevel3Slug() ?? ResolveLevel2Slug() ?? ResolveLevel1Slug() ?? ResolveLevel0Slug();
            string baseTitle;
            if (string.IsNullOrEmpty(deepest))
            {
                // The hub and the English mode, which have no resolved slug, use the generic
                // category title.
                baseTitle = LG["Meta_CategoryTitle"].Value;
            }
            else
            {
                // Same-named categories are disambiguated by an ancestor name.
                var displayName = ResolveSlugDisplayName(deepest);
                var ancestorName = CategorySeoText.ResolveDisambiguatingAncestorName(
                    displayName,
                    ResolveParentDisplayName(deepest),
                    ResolveGrandparentDisplayName(deepest),
                    AllCategoryLeafParentPairs());

                // Passes the full, root, and child title formats so CategorySeoText can pick one;
                // their selection rules live there.
                baseTitle = CategorySeoText.BuildTitle(
                    displayName,
                    ancestorName,
                    LG["Meta_CategoryTitle_RootFull"].Value,
                    LG["Meta_CategoryTitle_RootShort"].Value,
                    LG["Meta_CategoryTitle_ChildFull"].Value,
                    LG["Meta_CategoryTitle_ChildMid"].Value,
                    LG["Meta_CategoryTitle_ChildShort"].Value,
                    LG["Meta_CategoryTitle_ChildBare"].Value);
            }

            // Only the starting page counts. Pages appended by scrolling do not change the title,
            // and a single-page category never gets a page suffix.
            if (_startPage > 1 && _totalPages > 1)
            {
                var pageOf = string.Format(LG["Category_Pagination_PageOf"].Value, _startPage, _totalPages);
                // The brand suffix stays last: "<title> — <page> | GarreLor".
                const string brandSuffix = " | GarreLor";
                // Example: "Fantasy | GarreLor" on page 2 of 5 becomes "Fantasy — <page text> |
                // GarreLor".
                return baseTitle.EndsWith(brandSuffix, StringComparison.Ordinal)
                    ? baseTitle[..^brandSuffix.Length] + " — " + pageOf + brandSuffix
                    : baseTitle + " — " + pageOf;
            }

            return baseTitle;
        }
    }

    // Resolves the deepest non-"All" slug across the L0–L3 levels so the meta
    // description can look the category up in `_categories` and surface its
    // editorial `Description` (§60 Category Description). Empty when no
    // concrete category is selected (e.g. on the L0 "All" hub).
    private string? ActiveCategorySlug =>
        ResolveLevel3Slug() ?? ResolveLevel2Slug() ?? ResolveLevel1Slug() ?? ResolveLevel0Slug();

    private string CategoryMetaDescription
    {
        get
        {
            var deepest = ActiveCategorySlug;

            // The hub and the English mode get the generic description.
            if (string.IsNullOrEmpty(deepest))
                return LG["Meta_CategoryDescription"].Value;

            // The editorial description wins; the generated browse/discover text is only the
            // fallback.
            var categoryDescription = ResolveCategoryDescription(deepest);
            if (!string.IsNullOrWhiteSpace(categoryDescription))
                return CategorySeoText.BuildIntroDescription(categoryDescription);

            var displayName = ResolveSlugDisplayName(deepest);
            // _totalCount is the server's total for the current filters, so the generated text
            // reflects sort-independent but version-filtered counts.
            return CategorySeoText.BuildDescription(
                null, // no admin summary on this surface
                displayName,
                _totalCount,
                DescriptionLadder("Meta_CategoryDescription_Browse"),
                DescriptionLadder("Meta_CategoryDescription_Discover"),
                DescriptionLadder("Meta_CategoryDescription_BrowseWithSummary"),
                DescriptionLadder("Meta_CategoryDescription_DiscoverWithSummary"));
        }
    }

    // Builds one full→mid→short description ladder from localized keys.
    private CategorySeoText.BrandedDescriptionLadder DescriptionLadder(string key) => new(
        LG[key].Value,
        LG[key + "Mid"].Value,
        LG[key + "Short"].Value);

    // Display name for a slug; falls back to a title-cased leaf segment when the slug is unknown.
    private string ResolveSlugDisplayName(string slug)
    {
        // Unknown slugs fall back to SlugToTitle of the slug's leaf, so a bad lookup still yields
        // readable text.
        var match = _categories.FirstOrDefault(c => c.Slug == slug);
        return match is null ? SlugToTitle(CategorySlugPath.Leaf(slug)) : DisplayName(match);
    }

    private string? ResolveParentDisplayName(string slug)
    {
        var match = _categories.FirstOrDefault(c => c.Slug == slug);
        // A root category has no parent id, so this returns null for level-0 slugs.
        if (match?.ParentCategoryId is not int parentId) return null;
        var parent = _categories.FirstOrDefault(c => c.Id == parentId);
        return parent is null ? null : DisplayName(parent);
    }

    private string? ResolveGrandparentDisplayName(string slug)
    {
        var match = _categories.FirstOrDefault(c => c.Slug == slug);
        if (match?.ParentCategoryId is not int parentId) return null;
        var parent = _categories.FirstOrDefault(c => c.Id == parentId);
        // Both the parent and a grandparent are needed; a level-0 or level-1 slug yields null.
        if (parent?.ParentCategoryId is not int grandparentId) return null;
        var grandparent = _categories.FirstOrDefault(c => c.Id == grandparentId);
        return grandparent is null ? null : DisplayName(grandparent);
    }

    // (leaf name, direct-parent display name) for every category — feeds the
    // ancestor-disambiguation rule of the meta title.
    private IEnumerable<(string Name, string? ParentName)> AllCategoryLeafParentPairs() =>
        _categories.Select(c =>
        {
            // Looks up each parent by scanning _categories again, so this costs one pass per
            // category.
            string? parent = c.ParentCategoryId is int parentId
                ? _categories.FirstOrDefault(p => p.Id == parentId) is { } p ? DisplayName(p) : null
                : null;
            return (DisplayName(c), parent);
        });

    private string? ResolveCategoryDescription(string slug)
    {
        var match = _categories.FirstOrDefault(c => c.Slug == slug);
        // Chooses the description text for the current two-letter language via
        // CategoryDtoExtensions.
        return match is null ? null : CategoryDtoExtensions.DisplayDescription(match, CurrentLanguage);
    }

    // §60: rendered only on the deepest concrete category. Hidden on the L0 "All" hub.
    private string? ActiveCategoryIntro
    {
        get
        {
            if (_isAllLanguageMode) return null;
            var slug = ActiveCategorySlug;
            if (string.IsNullOrEmpty(slug)) return null;
            var description = ResolveCategoryDescription(slug);
            // Trimmed here so leading or trailing whitespace in stored descriptions does not show
            // in the intro block.
            return string.IsNullOrWhiteSpace(description) ? null : description!.Trim();
        }
    }

    private string BuildJsonLd()
    {
        // The English mode produces no JSON-LD text at all.
        if (_isAllLanguageMode) return string.Empty;

        var name = CategoryMetaTitle;
        var slug = ActiveCategorySlug;
        // The offset follows the starting page only, matching the canonical URL; for example,
        // _startPage 2 gives offset 24.
        var offset = (_startPage - 1) * PageSize;

        return SchemaOrgBuilder.BuildCategoryDocument(
            name, slug, _items, ShareUrls, 50, offset,
            totalCount: _totalCount,
            // Slugs of the selected category levels.
            level0Slug: ResolveLevel0Slug(),
            level1Slug: ResolveLevel1Slug(),
            level2Slug: ResolveLevel2Slug(),
            level3Slug: ResolveLevel3Slug(),
            importedStoriesIndexable: Flags.ImportedStoriesIndexable);
    }

    /// <summary>
    /// Order matters here: the labels must exist before BuildLevel0 and ApplyRouteToLevels compare
    /// against them, and the AI filter must be ready before any fetch.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _allLabel = L["Discover_All"];
        _englishLabel = L["Discover_English"];
        _activeLevel0 = _allLabel;
        _activeLevel1 = _allLabel;
        _activeLevel2 = _allLabel;
        _activeLevel3 = _allLabel;

        // The null key is the default order; SelectSort toggles back to it when the active key is
        // clicked again.
        _sortOptions =
        [
            new(null, L["Discover_SortDefault"]),
            new("trending", L["Discover_SortTrending"]),
            new("new", L["Discover_SortNew"]),
            new("top-rated", L["Discover_SortTopRated"]),
            new("complete", L["Discover_SortComplete"])
        ];

        // These three subscriptions are paired with the removals in Dispose.
        ReadingProgress.OnChanged += HandleProgressChanged;
        AuthState.OnAuthChanged += HandleAuthChanged;
        AiFilter.OnChanged += HandleAiFilterChanged;

        // The AI filter must be initialised before the first fetch because HideAiContent decides
        // the includeAi override sent with every story request.
        await AiFilter.InitializeAsync();

        // Loaded once per component instance; later route changes reuse this list.
        _categories = await ApiClient.GetCategoriesAsync();
        BuildLevel0();
        // Built first with no top ids so the grid can render, then rebuilt after
        // LoadTopCategoryPreferencesAsync completes.
        RebuildRootCategoryOrder();

        // Stories and preferences load concurrently; they write disjoint fields.
        await Task.WhenAll(
            HydrateAndLoadAsync(showSkeleton: true),
            LoadTopCategoryPreferencesAsync());

        RebuildRootCategoryOrder();
    }

    // The user's top categories reorder the root mood grid. Loaded only when
    // personalisation is enabled and the user is signed in.
    private async Task LoadTopCategoryPreferencesAsync()
    {
        // Guests and disabled personalisation keep the default root order.
        if (!Flags.PersonalizedHomeEnabled || !AuthState.IsLoggedIn)
        {
            _topCategoryIds = [];
            return;
        }

        try
        {
            // Hiding AI sends includeAi false; otherwise null leaves the server's default in
            // place. The same mapping is used for every story request.
            bool? hideAi = AiFilter.HideAiContent ? false : null;
            var home = await ApiClient.GetPersonalizedHomeAsync(
                CurrentLanguage,
                includeAi: hideAi);
            _topCategoryIds = home?.TopCategoryIds ?? [];
        }
        catch
        {
            // Any failure here only loses the personalised order; the page still renders.
            _topCategoryIds = [];
        }
    }

    private void RebuildRootCategoryOrder()
    {
        // The ordering depends on _topCategoryIds, so it must be rebuilt after they change.
        _rootCategoriesOrdered = CategoryOrderer.Order(
            _categories
                .Where(c => c.ParentCategoryId is null)
                // Mood cards are browsable hubs — an empty subtree hides.
                .Where(c => !AdEligibility.IsCategorySubtreeEmpty(c.DiscoverableStoryCount))
                .ToList(),
            _topCategoryIds,
            CurrentLanguage);
    }

    protected override async Task OnParametersSetAsync()
    {
        // With no categories no route can resolve, so the current state is left as it is.
        if (_categories.Count == 0) return;

        // Skip the redundant reload OnInitializedAsync already triggered for the same
        // initial route. Re-subscription paths (e.g. user navigates from a different
        // route) still re-fetch because the state key changes.
        var newKey = ComputeStateKey();
        // The first call after OnInitializedAsync sees the key that load just stored and returns.
        if (newKey == _lastLoadedStateKey) return;

        await HydrateAndLoadAsync();
    }

    /// <summary>
    /// Updated only after a completed or offline load. A NotFound route or a non-transient
    /// exception leaves the old key, so revisiting the same route retries the load.
    /// </summary>
    private string _lastLoadedStateKey = "";

    /// <summary>
    /// Example key: "fantasy||||2|new|mv=False". A null Page becomes 1, so /category and
    /// /category/page/1 share a key.
    /// </summary>
    private string ComputeStateKey() =>
        $"{Level0Slug}|{Level1Slug}|{Level2Slug}|{Level3Slug}|{Page ?? 1}|{Sort}|mv={MultipleVersions}";

    private async Task HydrateAndLoadAsync(bool showSkeleton = true)
    {
        if (showSkeleton)
        {
            // Clears the previous list first so a reload never shows stale stories under a new
            // category.
            _isInitialLoad = true;
            _items = [];
            _totalCount = 0;
            _totalPages = 1;
        }

        // §20 infinite scroll: the URL's /page/N segment is the server-fetch STARTING
        // page (preserves bookmarks + OG metadata). PageSize=24 per page → page N is
        // fetched at skip=(N-1)*24. After loading, additional older pages are appended
        // client-side via LoadMoreAsync as the user scrolls; no ?page=N query string here.
        _startPage = Page is null or <= 1 ? 1 : Page.Value;
        // A full reload always restarts the loaded range at a single page.
        _endPage = _startPage;
        _isAllLanguageMode = false;

        // Every selection is reset before the route is applied, so a shorter route leaves no stale
        // deeper label.
        _activeLevel0 = _allLabel;
        _activeLevel1 = _allLabel;
        _activeLevel2 = _allLabel;
        _activeLevel3 = _allLabel;
        _level1Labels = [];
        _level2Labels = [];
        _level3Labels = [];

        // Must run after the reset above; it fills in only the levels present in the route.
        ApplyRouteToLevels();

        if (_routeCategoryUnresolved)
        {
            // The story fetch and the state-key update are both skipped for unresolved routes.
            Navigation.NotFound();
            return;
        }

        bool? aiOverride = AiFilter.HideAiContent ? false : null;

        try
        {
            // The English mode fetches every English story in one call and sorts it client-side,
            // so the range collapses to page 1 of 1.
            if (_activeLevel0 == _englishLabel)
            {
                _isAllLanguageMode = true;
                var all = await ApiClient.GetStoriesByLanguageAsync("en", includeAi: aiOverride);
                _items = ApplyClientSortForLanguageMode(all).ToList();
                // Counted after client sorting, so the "complete" sort, which also filters,
                // shrinks the total.
                _totalCount = _items.Count;
                _totalPages = 1;
                _startPage = 1;
                _endPage = 1;
            }
            else
            {
                // Uses the deepest resolved level, or "all" on the hub.
                var activeSlug = ResolveActiveCategorySlugForApi();
                var order = StorySortOrderExtensions.ParseOrDefault(Sort);
                var result = await ApiClient.GetStoriesByCategoryAsync(
                    activeSlug,
                    page: _startPage,
                    pageSize: PageSize,
                    sort: order,
                    language: CurrentLanguage,
                    requireMultipleVersions: MultipleVersions,
                    includeAi: aiOverride);

                _items = result.Items.ToList();
                _totalCount = result.TotalCount;
                _totalPages = result.TotalPages;
                // Takes the page reported by the server rather than the requested one, so the
                // range and the prev/next links follow the response.
                _startPage = result.Page;
                _endPage = result.Page;
            }

            _isOffline = false;
            _lastLoadedStateKey = ComputeStateKey();
        }
        catch (Exception ex) when (TransientNetworkFailure.IsTransient(ex))
        {
            // Only transport-level failures render the offline state; other faults
            // propagate so they are not mistaken for connectivity problems (§86).
            Logger.LogInformation(ex,
                "Category load could not reach the API; rendering the offline state "
                + "(level0={Level0} page={Page}).",
                Level0Slug, _startPage);
            // Offline state: an empty list with one page, and the key is stored so the same route
            // is not re-requested on every parameter set.
            _isOffline = true;
            _items = [];
            _totalCount = 0;
            _totalPages = 1;
            _lastLoadedStateKey = ComputeStateKey();
        }
        finally
        {
            // Runs even when a non-transient exception propagates, so the skeleton never stays on.
            _isInitialLoad = false;
        }

        // Reached only after a successful or offline load; with an empty list it simply clears the
        // progress map.
        await RefreshProgressAsync();
    }

    private async Task RefreshProgressAsync()
    {
        // Skips the service call when there is nothing to match progress against.
        if (_items.Count == 0)
        {
            _progressByStoryId = new();
            return;
        }

        var progress = await ReadingProgress.GetAllForHomeAsync(_items);
        // Keyed by story id; ToDictionary throws if the service returns two entries for the same
        // story.
        _progressByStoryId = progress.ToDictionary(p => p.Story.Id);
    }

    /// <summary>
    /// Null means no progress record exists for that story, which is different from 0 percent.
    /// </summary>
    private int? GetProgressPercent(int storyId) =>
        _progressByStoryId.TryGetValue(storyId, out var p) ? p.PercentComplete : null;

    private bool IsReadingComplete(int storyId) =>
        _progressByStoryId.TryGetValue(storyId, out var p) && p.IsCompleted;

    /// <summary>
    /// An async void event handler; InvokeAsync marshals the re-render onto the component's
    /// dispatcher.
    /// </summary>
    private async void HandleProgressChanged()
    {
        await RefreshProgressAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A sign-in change only refreshes progress; the story list and top categories are not reloaded
    /// here.
    /// </summary>
    private async void HandleAuthChanged()
    {
        await RefreshProgressAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async void HandleAiFilterChanged()
    {
        // The whole reload runs on the dispatcher because a new AI setting changes includeAi for
        // every request.
        await InvokeAsync(async () =>
        {
            await HydrateAndLoadAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Detaches from the services so they stop calling into a disposed component.
    /// </summary>
    public void Dispose()
    {
        ReadingProgress.OnChanged -= HandleProgressChanged;
        AuthState.OnAuthChanged -= HandleAuthChanged;
        AiFilter.OnChanged -= HandleAiFilterChanged;
    }

    /// <summary>
    /// Example for a German UI: [All, German root names..., English]. An English UI gets no English
    /// tab.
    /// </summary>
    private void BuildLevel0()
    {
        // §108: "All" first, then the root categories, and the "English" tab last
        // for non-English users.
        var labels = new List<string> { _allLabel }; // "All" (§95 — All first)
        labels.AddRange(_categories
            .Where(c => c.ParentCategoryId is null)
            // An empty subtree hides even at the top of the browse tabs.
            .Where(c => !AdEligibility.IsCategorySubtreeEmpty(c.DiscoverableStoryCount))
            .Select(c => DisplayName(c)));
        if (!IsEnglish)
            labels.Add(_englishLabel);
        _level0Labels = labels;
    }

    /// <summary>
    /// targetLevel is 1 to 3 and names the row that receives the children of parent.
    /// </summary>
    private void BuildChildrenFor(CategoryDto parent, int targetLevel)
    {
        var children = _categories
            .Where(c => c.ParentCategoryId == parent.Id)
            // §102 backstop: a subcategory whose whole reachable subtree is empty never gets a
            // tab chip — that keeps /category/{parent}/{child} from resolving to a dead page.
            .Where(c => !AdEligibility.IsCategorySubtreeEmpty(c.DiscoverableStoryCount))
            .ToList();
        if (children.Count == 0)
        {
            // Leaf or empty subtree — clear any pre-populated deeper level labels so
            // breadcrumb / chip rendering doesn't carry stale values from a prior route.
            if (targetLevel <= 1) _level1Labels = [];
            // Clears the target row and every deeper row, so a leaf at level 1 empties rows 1, 2
            // and 3.
            if (targetLevel <= 2) _level2Labels = [];
            _level3Labels = [];
            return;
        }

        var labels = new List<string> { _allLabel }; // "All" first (§95)
        foreach (var c in children) labels.Add(DisplayName(c));

        // Filling a row empties the rows below it, which are filled again only if the route goes
        // deeper.
        switch (targetLevel)
        {
            case 1: _level1Labels = labels; _level2Labels = []; _level3Labels = []; break;
            case 2: _level2Labels = labels; _level3Labels = []; break;
            default: _level3Labels = labels; break;
        }
    }

    /// <summary>
    /// The labels are set before navigating because NavigateToResetPage builds the path from them
    /// through Resolve*Slug.
    /// </summary>
    private void SelectLevel0(string label)
    {
        _activeLevel0 = label;
        _activeLevel1 = _allLabel;
        _activeLevel2 = _allLabel;
        _activeLevel3 = _allLabel;
        NavigateToResetPage();
    }

    private void SelectLevel1(string label)
    {
        _activeLevel1 = label;
        _activeLevel2 = _allLabel;
        _activeLevel3 = _allLabel;
        NavigateToResetPage();
    }

    private void SelectLevel2(string label)
    {
        _activeLevel2 = label;
        _activeLevel3 = _allLabel;
        NavigateToResetPage();
    }

    private void SelectLevel3(string label)
    {
        _activeLevel3 = label;
        NavigateToResetPage();
    }

    private void SelectSort(string? sort)
    {
        // Setting the parameter directly lets AppendResetQuery in NavigateToResetPage see the new
        // value; clicking the active sort again clears it.
        Sort = Sort == sort ? null : sort;
        NavigateToResetPage();
    }

    private void NavigateToResetPage()
    {
        // Navigate to the base URL (no /page/N segment) so the §20 ladder starts fresh
        // at page 1. Refresh / bookmark share / OG scrape all derive from the base URL;
        // infinite scroll subsequently appends pages 2..N client-side.
        var path = _activeLevel0 == _englishLabel ? "category/english" : BuildPath(ResolveLevel0Slug(), ResolveLevel1Slug(), ResolveLevel2Slug(), ResolveLevel3Slug());
        // replace: false adds a history entry, so Back returns to the previous filter state.
        Navigation.NavigateTo(AppendResetQuery(path), forceLoad: false, replace: false);
    }

    private void ToggleMultipleVersions()
    {
        MultipleVersions = !MultipleVersions;
        NavigateToResetPage();
    }

    // §20 client-side infinite scroll: append the next older page (_endPage + 1) to
    // the rendered items, refresh totals, and ask the JS InfiniteScroll module to
    // replace the URL with the new page so a later F5 / OG re-scrape lands on the
    // correct discoverable URL.
    private async Task LoadMoreAsync()
    {
        // Stops when a page is already loading or the last page is loaded.
        if (_isPagingLoad || !HasMore) return;
        _isPagingLoad = true;

        try
        {
            var activeSlug = ResolveActiveCategorySlugForApi();
            var order = StorySortOrderExtensions.ParseOrDefault(Sort);
            bool? aiOverride = AiFilter.HideAiContent ? false : null;
            // Requests the page after the last loaded one, keeping the range contiguous.
            var nextPage = _endPage + 1;

            // §96: MultipleVersions applies to every appended page, not just the first.
            var result = await ApiClient.GetStoriesByCategoryAsync(
                activeSlug,
                page: nextPage,
                pageSize: PageSize,
                sort: order,
                language: CurrentLanguage,
                requireMultipleVersions: MultipleVersions,
                includeAi: aiOverride);

            if (result.Items.Count > 0)
                _items.AddRange(result.Items);

            // Totals are refreshed on each append, so counts follow server changes made while
            // scrolling.
            _totalCount = result.TotalCount;
            _totalPages = result.TotalPages;
            // The end of the range moves to the page the server actually returned.
            _endPage = result.Page;

            await RefreshProgressAsync();

            var newRelativeUrl = BuildRelativeCategoryUrl(_endPage);
            try
            {
                // Calls the JS module's replacePath function; a failure leaves the stories
                // appended but the address unchanged.
                await JS.InvokeVoidAsync("garreLorInfiniteScroll.replacePath", newRelativeUrl);
            }
            catch
            {
                // Non-fatal — URL stays on the previous page until the next replacePath tick.
            }
        }
        catch (Exception ex) when (TransientNetworkFailure.IsTransient(ex))
        {
            // Non-fatal: the pages already loaded stay on screen.
            Logger.LogInformation(ex, "Category page {Page} could not be appended — the API is unreachable.", _endPage + 1);
        }
        finally
        {
            // Released in finally so a failed append does not block later scrolling.
            _isPagingLoad = false;
        }
    }

    private string BuildRelativeCategoryUrl(int page)
    {
        var l0 = ResolveLevel0Slug();
        var l1 = ResolveLevel1Slug();
        var l2 = ResolveLevel2Slug();
        var l3 = ResolveLevel3Slug();
        // Built from the resolved labels, not the route parameters, so tab changes are reflected
        // immediately.
        var basePath = _activeLevel0 == _englishLabel
            ? "/category/english"
            : "/" + BuildPath(l0, l1, l2, l3);
        // No ?page= (§20); ≤1 → base URL so the bare page stays canonical.
        var paged = page > 1 ? $"{basePath}/page/{page}" : basePath;
        // Example: leaf slug "fantasy", page 3, sort "new" gives
        // "/category/fantasy/page/3?sort=new". The slash is trimmed because AppendQuery adds
        // exactly one.
        return AppendQuery(paged.TrimStart('/'), Sort, MultipleVersions);
    }

    /// <summary>Resolves URL L0…L3 slug segments to display tab labels; sets <see cref="_routeCategoryUnresolved"/> when any route slug does not match <c>/category</c> API data.</summary>
    private void ApplyRouteToLevels()
    {
        // Reset on every call so an earlier bad route does not mark a valid one.
        _routeCategoryUnresolved = false;

        // A route segment matches a category's leaf slug, case-insensitively.
        static bool Matches(CategoryDto c, string segment) =>
            CategorySlugPath.Leaf(c.Slug).Equals(segment, StringComparison.OrdinalIgnoreCase);

        if (_categories.Count == 0)
            return;

        // No level-0 segment means the hub, with every level left at "All".
        if (string.IsNullOrWhiteSpace(Level0Slug))
            return;

        // For an English UI "english" is not special; it is looked up as a category, and without a
        // matching root it is treated as unresolved.
        if (Level0Slug.Equals("english", StringComparison.OrdinalIgnoreCase) && !IsEnglish)
        {
            _activeLevel0 = _englishLabel;
            return;
        }

        // Blank segments are dropped and at most four are kept; each is later matched only among
        // the children of the previous match.
        var segments = new[] { Level0Slug, Level1Slug, Level2Slug, Level3Slug }
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .SelectMany(s => s!.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .Take(4)
            .ToArray();

        if (segments.Length == 0)
            return;

        // Level 0 must be a root; matching is case-insensitive against the leaf slug.
        var l0 = _categories.FirstOrDefault(c => c.ParentCategoryId is null && Matches(c, segments[0]));
        if (l0 is null)
        {
            _routeCategoryUnresolved = true;
            return;
        }

        _activeLevel0 = DisplayName(l0);
        // The child row is built before descending, so a route that stops here still shows level-1
        // chips.
        BuildChildrenFor(l0, 1);
        if (segments.Length < 2)
            return;

        var l1 = _categories.FirstOrDefault(c => c.ParentCategoryId == l0.Id && Matches(c, segments[1]));
        if (l1 is null)
        {
            _routeCategoryUnresolved = true;
            return;
        }

        _activeLevel1 = DisplayName(l1);
        BuildChildrenFor(l1, 2);
        if (segments.Length < 3)
            return;

        var l2 = _categories.FirstOrDefault(c => c.ParentCategoryId == l1.Id && Matches(c, segments[2]));
        if (l2 is null)
        {
            _routeCategoryUnresolved = true;
            return;
        }

        _activeLevel2 = DisplayName(l2);
        BuildChildrenFor(l2, 3);
        if (segments.Length < 4)
            return;

        var l3 = _categories.FirstOrDefault(c => c.ParentCategoryId == l2.Id && Matches(c, segments[3]));
        if (l3 is null)
        {
            _routeCategoryUnresolved = true;
            return;
        }

        _activeLevel3 = DisplayName(l3);
    }

    /// <summary>Deepest concrete category slug used for story list API (L3 → L2 → L1 → L0).</summary>
    private string ResolveActiveCategorySlugForApi()
    {
        // "all" is the API's category value for the unfiltered hub.
        var deep = ResolveLevel3Slug() ?? ResolveLevel2Slug() ?? ResolveLevel1Slug() ?? ResolveLevel0Slug();
        return string.IsNullOrEmpty(deep) ? "all" : deep;
    }

    /// <summary>
    /// The Resolve*Slug methods each re-walk from the root with the current labels, so they follow
    /// any selection change without caching.
    /// </summary>
    private string? ResolveLevel0Slug()
    {
        // §108: resolves by display name in the ACTIVE language (the tab labels shown), so a
        // German-only root still resolves when the user navigates within the German tabset.
        return _categories.FirstOrDefault(c =>
            c.ParentCategoryId is null && DisplayName(c) == _activeLevel0)?.Slug;
    }

    private string? ResolveLevel1Slug()
    {
        var l0 = _categories.FirstOrDefault(c => c.ParentCategoryId is null && DisplayName(c) == _activeLevel0);
        if (l0 is null) return null;
        var l1 = _categories.FirstOrDefault(c => c.ParentCategoryId == l0.Id && DisplayName(c) == _activeLevel1);
        return l1?.Slug;
    }

    private string? ResolveLevel2Slug()
    {
        var l0 = _categories.FirstOrDefault(c => c.ParentCategoryId is null && DisplayName(c) == _activeLevel0);
        if (l0 is null) return null;
        var l1 = _categories.FirstOrDefault(c => c.ParentCategoryId == l0.Id && DisplayName(c) == _activeLevel1);
        if (l1 is null) return null;
        var l2 = _categories.FirstOrDefault(c => c.ParentCategoryId == l1.Id && DisplayName(c) == _activeLevel2);
        return l2?.Slug;
    }

    private string? ResolveLevel3Slug()
    {
        var l0 = _categories.FirstOrDefault(c => c.ParentCategoryId is null && DisplayName(c) == _activeLevel0);
        if (l0 is null) return null;
        var l1 = _categories.FirstOrDefault(c => c.ParentCategoryId == l0.Id && DisplayName(c) == _activeLevel1);
        if (l1 is null) return null;
        var l2 = _categories.FirstOrDefault(c => c.ParentCategoryId == l1.Id && DisplayName(c) == _activeLevel2);
        if (l2 is null) return null;
        var l3 = _categories.FirstOrDefault(c => c.ParentCategoryId == l2.Id && DisplayName(c) == _activeLevel3);
        return l3?.Slug;
    }

    private IEnumerable<StoryDto> ApplyClientSortForLanguageMode(IEnumerable<StoryDto> stories) =>
        string.IsNullOrEmpty(Sort) ? stories : Sort.ToLowerInvariant() switch
        {
            "trending" => stories.OrderByDescending(s => s.ReviewCount),
            "new" => stories.OrderByDescending(s => s.PublishedDate),
            "top-rated" => stories.OrderByDescending(s => s.Rating).ThenByDescending(s => s.ReviewCount),
            "complete" => stories.Where(s => s.IsComplete).OrderByDescending(s => s.Rating),
            _ => stories
        };

    private static string SlugToTitle(string slug)
    {
        if (string.IsNullOrEmpty(slug))
            return string.Empty;

        // Example: "short_story-x" becomes "Short Story X"; hyphens, underscores and runs of
        // separators all become single spaces.
        var parts = slug.Replace('-', ' ').Replace('_', ' ').Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return string.Join(' ', parts.Select(w => char.ToUpperInvariant(w[0]) + w[1..]));
    }

    /// <summary>
    /// A null Key is the default sort option.
    /// </summary>
    private record SortOption(string? Key, string Label);

    // ── ActiveFilters helpers ─────────────────────────────────────────────────

    private bool HasActiveFilters =>
        _activeLevel0 != _allLabel || !string.IsNullOrEmpty(Sort) || MultipleVersions;

    // ── Filter ChipRow helpers ────────────────────────────────────────────────

    // §77.4: descriptor for a mood card — prefers the German descriptor when in German
    // and a translation exists; falls back to the English value (§60 Description).
    private string DescriptorFor(CategoryDto cat) =>
        IsEnglish || string.IsNullOrWhiteSpace(cat.DescriptionDe)
            ? cat.Description
            : cat.DescriptionDe!;

    /// <summary>
    /// Keeps the resolved levels above the clicked level, replaces the clicked level, and drops
    /// every deeper level. Example: Fantasy selected, level-1 click →
    /// category/fantasy/&lt;child&gt;; level-0 "All" → category.
    /// </summary>
    private string BuildTabHref(int level, string label)
    {
        // The English tab always links to its fixed path; current sort and versions are kept.
        if (level == 0 && label == _englishLabel)
            return AppendResetQuery("category/english");

        var l0Dto = _categories.FirstOrDefault(c => c.ParentCategoryId is null && DisplayName(c) == _activeLevel0);
        var l1Dto = l0Dto is not null
            ? _categories.FirstOrDefault(c => c.ParentCategoryId == l0Dto.Id && DisplayName(c) == _activeLevel1)
            : null;
        var l2Dto = l1Dto is not null
            ? _categories.FirstOrDefault(c => c.ParentCategoryId == l1Dto.Id && DisplayName(c) == _activeLevel2)
            : null;

        // A null new slug at any level makes BuildPath stop there, dropping all deeper segments.
        var newL0Slug = level == 0
            ? CategoryDtoSlugByLabel(null, label)
            : (l0Dto?.Slug);
        var newL1Slug = level switch
        {
            0 => (string?)null,
            1 => l0Dto is not null ? CategoryDtoSlugByLabel(l0Dto.Id, label) : null,
            _ => l1Dto?.Slug
        };
        var newL2Slug = level switch
        {
            0 or 1 => (string?)null,
            2 => l1Dto is not null ? CategoryDtoSlugByLabel(l1Dto.Id, label) : null,
            _ => l2Dto?.Slug
        };
        var newL3Slug = level == 3
            ? (l2Dto is not null ? CategoryDtoSlugByLabel(l2Dto.Id, label) : null)
            : null;

        return AppendResetQuery(BuildPath(newL0Slug, newL1Slug, newL2Slug, newL3Slug));
    }

    /// <summary>
    /// Removing a level equals choosing "All" at that level, which also drops every deeper level.
    /// </summary>
    private string RemoveLevel0Href() => BuildTabHref(0, _allLabel);
    private string RemoveLevel1Href() => BuildTabHref(1, _allLabel);
    private string RemoveLevel2Href() => BuildTabHref(2, _allLabel);
    private string RemoveLevel3Href() => BuildTabHref(3, _allLabel);

    /// <summary>
    /// Keeps the category path and the versions flag and drops only the sort.
    /// </summary>
    private string RemoveSortHref() =>
        AppendQuery(CurrentPathForFacetRemoval(), null, MultipleVersions);

    private string RemoveMultipleVersionsHref() =>
        AppendQuery(CurrentPathForFacetRemoval(), Sort, false);

    /// <summary>
    /// Same path choice as NavigateToResetPage, without any page segment.
    /// </summary>
    private string CurrentPathForFacetRemoval() =>
        _activeLevel0 == _englishLabel
            ? "category/english"
            : BuildPath(ResolveLevel0Slug(), ResolveLevel1Slug(), ResolveLevel2Slug(), ResolveLevel3Slug());

    /// <summary>
    /// A null parentId matches root categories; the "All" label yields null instead of a lookup.
    /// </summary>
    private string? CategoryDtoSlugByLabel(int? parentId, string label)
    {
        // §108: same language-aware resolution as the tab click handler.
        return label == _allLabel ? null : _categories.FirstOrDefault(c =>
            c.ParentCategoryId == parentId && DisplayName(c) == label)?.Slug;
    }

    /// <summary>
    /// Stops at the first empty level and escapes each leaf segment; for example, ("fantasy", null,
    /// x, y) gives "category/fantasy".
    /// </summary>
    private static string BuildPath(string? l0, string? l1, string? l2, string? l3)
    {
        if (string.IsNullOrEmpty(l0))
            return "category";

        var s0 = Uri.EscapeDataString(CategorySlugPath.Leaf(l0));
        if (string.IsNullOrEmpty(l1))
            return $"category/{s0}";

        var s1 = Uri.EscapeDataString(CategorySlugPath.Leaf(l1));
        if (string.IsNullOrEmpty(l2))
            return $"category/{s0}/{s1}";

        var s2 = Uri.EscapeDataString(CategorySlugPath.Leaf(l2));
        if (string.IsNullOrEmpty(l3))
            return $"category/{s0}/{s1}/{s2}";

        var s3 = Uri.EscapeDataString(CategorySlugPath.Leaf(l3));
        return $"category/{s0}/{s1}/{s2}/{s3}";
    }

    /// <summary>
    /// Appends sort and multipleVersions query parameters to a category navigation path.
    /// Preserves active filter state across facet changes (category select, clear-filters).
    /// </summary>
    private string AppendResetQuery(string path) => AppendQuery(path, Sort, MultipleVersions);

    /// <summary>
    /// Example: ("category/fantasy", "top-rated", true) gives
    /// "/category/fantasy?sort=top-rated&amp;multipleVersions=true"; false and empty values are
    /// omitted.
    /// </summary>
    private static string AppendQuery(string path, string? sort, bool multipleVersions)
    {
        var parts = new List<string>();
        if (!string.IsNullOrEmpty(sort))
            parts.Add($"sort={Uri.EscapeDataString(sort)}");
        if (multipleVersions)
            parts.Add("multipleVersions=true");
        var qs = parts.Count == 0 ? string.Empty : "?" + string.Join('&', parts);
        return "/" + path + qs;
    }

    /// <summary>
    /// Sort links keep the category and the versions flag and always point to page 1.
    /// </summary>
    private string BuildSortHref(string? sort) =>
        AppendQuery(CurrentPathForFacetRemoval(), sort, MultipleVersions);

    // ── Filter sheet helpers ──────────────────────────────────────────────────

    private async Task OpenFilterSheetAsync()
    {
        // The sheet edits copies, so closing it without applying leaves the URL unchanged.
        _pendingSort = Sort;
        _pendingMultipleVersions = MultipleVersions;
        if (_filterSheetRef is not null)
            await _filterSheetRef.ShowAsync();
    }

    private void SelectPendingSort(string? sort)
    {
        // Picking the selected sort again clears it, like SelectSort.
        _pendingSort = _pendingSort == sort ? null : sort;
    }

    private void TogglePendingMultipleVersions()
    {
        _pendingMultipleVersions = !_pendingMultipleVersions;
    }

    private void ApplyFilterSheet()
    {
        // Commits the draft values to the parameters that NavigateToResetPage reads when it builds
        // the query.
        Sort = _pendingSort;
        MultipleVersions = _pendingMultipleVersions;
        NavigateToResetPage();
    }
}
