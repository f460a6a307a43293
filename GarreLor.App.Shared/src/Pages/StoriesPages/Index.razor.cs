/*
 * Renders the public stories hub: head metadata, a hero, sort and language filter chips, a story
 * grid and a pager. The route page number and the sort and lang query values are clamped or
 * normalized into page, sort and language values. These feed the head tags, the links and the API
 * request. OnParametersSetAsync and the AI-filter change handler both build a state key from those
 * values plus the AI-hiding flag, and call LoadAsync only when that key differs from the last one
 * loaded. LoadAsync fills the shared item, count and page fields that BuildRenderTree reads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Public hub listing all published stories, with sort and language facets and paging.
/// Data loads in <c>OnParametersSetAsync</c> pinned to a per-URL state key; facet params ride the
/// query string ("?sort=trending&amp;lang=en").
/// </summary>
[Route($"{BasePath}")]
[Route($"{BasePath}/page/{{Page:int}}")]
public class Index : ComponentBase, IDisposable
{
    /// <summary>Canonical route of the hub.</summary>
    public const string BasePath = "/stories";

    /// <summary>Backend slug for all published stories.</summary>
    private const string AllCatalogueSlug = "all";

    /// <summary>Stories per page.</summary>
    private const int PageSize = 24;

    /// <summary>Highest page number that is honoured.</summary>
    private const int MaxPage = 500;

    /// <summary>
    /// Added as a bare attribute on every element this component builds, so scoped styles for the
    /// hub can match them.
    /// </summary>
    private const string CssScope = "b-eadxrxcalc";

    /// <summary>
    /// Page results from the last load; it starts empty so the grid branch is never reached before
    /// data arrives.
    /// </summary>
    private IReadOnlyList<StoryDto> _items = Array.Empty<StoryDto>();
    private int _totalCount;
    /// <summary>
    /// Never below 1, so the pager is hidden and out-of-range checks compare against page 1 until a
    /// load reports more.
    /// </summary>
    private int _totalPages = 1;
    /// <summary>
    /// Starts true so the first render shows the spinner instead of the empty state.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Null at first, so the first parameter set always loads; it is also set after a transient
    /// failure, so the same state is not retried until page, sort, language or the AI flag changes.
    /// </summary>
    private string? _lastLoadedStateKey;

    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private ICultureService CultureService { get; set; } = null!;
    [Inject] private IAiContentFilterService AiFilter { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private ILogger<Index> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<StoriesHubResource> L { get; set; } = null!;

    /// <summary>Set by the second <c>[Route]</c>; null on the bare hub.</summary>
    [Parameter]
    public int? Page { get; set; }

    /// <summary>"sort" facet: null = newest-first default; "trending" | "top-rated" | "complete".</summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "sort")]
    public string? Sort { get; set; }

    /// <summary>"lang" facet: null/"all" = every language; "en" | "de".</summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "lang")]
    public string? Lang { get; set; }

    /// <summary>
    /// A missing or non-positive page falls back to 1, and large pages are capped, for example
    /// /stories/page/900 becomes page 500.
    /// </summary>
    private int CurrentPage => Page is >= 1 ? Math.Min(Page.Value, MaxPage) : 1;

    /// <summary>Null/unknown token = default newest-first ordering.</summary>
    private string? NormalizedSort => SortOptions.Select(o => o.Key).FirstOrDefault(k => k == Sort);

    /// <summary>Null/"all" = no language filter.</summary>
    private string? NormalizedLang => Lang is "en" or "de" ? Lang : null;

    /// <summary>
    /// True when a recognised sort or language is in the query; it drives noindex, the canonical
    /// and whether head prev/next links are emitted.
    /// </summary>
    private bool HasActiveFacets => NormalizedSort is not null || NormalizedLang is not null;

    /// <summary>
    /// An explicit lang facet wins; otherwise the UI culture's first two letters are sent to the
    /// API, so the UI language is part of what gets loaded.
    /// </summary>
    private string RequestLanguage => NormalizedLang ?? CurrentUiLanguage;

    /// <summary>
    /// Takes the two-letter prefix, for example "de-DE" gives "de", and falls back to "en" for
    /// shorter culture strings.
    /// </summary>
    private string CurrentUiLanguage => CultureService.CurrentCulture.Length >= 2
        ? CultureService.CurrentCulture[..2]
        : "en";

    /// <summary>
    /// Rebuilt on each access so labels follow the current localizer; the keys are the only sort
    /// values NormalizedSort accepts, matched case-sensitively, so "Trending" falls back to
    /// newest-first.
    /// </summary>
    private (string? Key, string Label)[] SortOptions => new[]
    {
        ((string?)null, L["StoriesHub_SortNewest"].Value),
        ((string?)"trending", L["StoriesHub_SortTrending"].Value),
        ((string?)"top-rated", L["StoriesHub_SortTopRated"].Value),
        ((string?)"complete", L["StoriesHub_SortComplete"].Value),
    };

    /// <summary>
    /// The null key stands for "every language", so its chip is selected when no valid lang is
    /// present.
    /// </summary>
    private (string? Key, string Label)[] LanguageOptions => new[]
    {
        ((string?)null, L["StoriesHub_LangDefault"].Value),
        ((string?)"en", L["StoriesHub_LangEnglish"].Value),
        ((string?)"de", L["StoriesHub_LangGerman"].Value),
    };

    /// <summary>
    /// Filtered states collapse their canonical onto the bare hub (so a facet toggle never coexists with a
    /// competing canonical) and are the sanctioned noindex,follow state.
    /// </summary>
    private string CanonicalUrl => ShareUrls.BuildAbsoluteUrl(HasActiveFacets ? BasePath : PagePath(CurrentPage));

    /// <summary>
    /// False until a load has run, since _totalPages starts at 1; after a load, /stories/page/7
    /// with three pages of results is out of range.
    /// </summary>
    private bool IsPageOutOfRange => CurrentPage > _totalPages;

    /// <summary>
    /// Out-of-range pages are also marked noindex,follow, so links on an empty page can still be
    /// followed.
    /// </summary>
    private string? RobotsDirective => HasActiveFacets || IsPageOutOfRange ? "noindex,follow" : null;

    /// <summary>
    /// Head links are absolute and omitted in filtered states, matching the canonical collapsing to
    /// the bare hub.
    /// </summary>
    private string? PrevPageUrl => HasActiveFacets || CurrentPage <= 1
        ? null
        : ShareUrls.BuildAbsoluteUrl(PagePath(CurrentPage - 1));

    /// <summary>
    /// Omitted on the last page; before a load _totalPages is 1, so it is null then.
    /// </summary>
    private string? NextPageUrl => HasActiveFacets || CurrentPage >= _totalPages
        ? null
        : ShareUrls.BuildAbsoluteUrl(PagePath(CurrentPage + 1));

    /// <summary>
    /// Zero-based rank of the first item on this page, for example page 3 gives 48; passed to the
    /// structured-data builder.
    /// </summary>
    private int PositionOffset => (CurrentPage - 1) * PageSize;

    /// <summary>
    /// Page 1 has no /page/1 form, so links to it use the bare hub path.
    /// </summary>
    private static string PagePath(int page) => page > 1 ? $"{BasePath}/page/{page}" : BasePath;

    /// <summary>In-hub facet link: same page, only the facet param set (noindex'd state).</summary>
    private static string BuildFacetHref(string? sort, string? lang) => AppendQuery(BasePath, sort, lang);

    /// <summary>
    /// Unlike PrevPageUrl this in-page link is kept in filtered states and carries the facets
    /// along.
    /// </summary>
    private string? PrevPageHref => CurrentPage <= 1
        ? null
        : AppendQuery(PagePath(CurrentPage - 1), NormalizedSort, NormalizedLang);

    private string? NextPageHref => CurrentPage >= _totalPages
        ? null
        : AppendQuery(PagePath(CurrentPage + 1), NormalizedSort, NormalizedLang);

    /// <summary>Keeps the active facet on pager links so paging a filtered view doesn't snap back to all.</summary>
    private static string AppendQuery(string path, string? sort, string? lang)
    {
        // Sort is added before lang, for example ("/stories/page/2", "trending", "en") gives
        // "/stories/page/2?sort=trending&lang=en"; with neither set, the path is returned
        // unchanged.
        var parts = new List<string>(2);
        if (!string.IsNullOrEmpty(sort)) parts.Add("sort=" + Uri.EscapeDataString(sort));
        if (!string.IsNullOrEmpty(lang)) parts.Add("lang=" + Uri.EscapeDataString(lang));
        return parts.Count == 0 ? path : $"{path}?{string.Join('&', parts)}";
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the diff algorithm can match frames between renders;
    /// chips and cards inside loops reuse one number per iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", L["StoriesHub_MetaTitle"].Value);
        builder.AddComponentParameter(2, "Description", L["StoriesHub_MetaDescription"].Value);
        builder.AddComponentParameter(3, "PageUrl", CanonicalUrl);
        builder.AddComponentParameter(4, "RobotsDirective", RobotsDirective);
        builder.AddComponentParameter(5, "PrevPageUrl", PrevPageUrl);
        builder.AddComponentParameter(6, "NextPageUrl", NextPageUrl);
        // The structured data is built from whatever _items holds at render time, which is empty
        // while the first load is running.
        builder.AddComponentParameter(7, "JsonLdDocument",
            SchemaOrgBuilder.BuildStoriesListDocument(_items, ShareUrls, _totalCount, PositionOffset, Flags.ImportedStoriesIndexable));
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "stories-hub-page");
        builder.AddAttribute(12, "data-testid", "stories-hub-page");
        builder.AddAttribute(13, CssScope);

        builder.OpenComponent<PageHero>(20);
        builder.AddComponentParameter(21, "Eyebrow", L["StoriesHub_HeroEyebrow"].Value);
        builder.AddComponentParameter(22, "Title", L["StoriesHub_HeroTitle"].Value);
        builder.AddComponentParameter(23, "Description", L["StoriesHub_HeroDescription"].Value);
        builder.AddComponentParameter(24, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(25, "a");
            actions.AddAttribute(26, "class", "os-btn os-btn-ghost");
            actions.AddAttribute(27, "href", "/category");
            actions.AddAttribute(28, "data-testid", "stories-hub-categories-link");
            actions.AddAttribute(29, CssScope);
            actions.AddContent(30, L["StoriesHub_BrowseCategories"].Value);
            actions.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "stories-hub-page__facets");
        builder.AddAttribute(42, CssScope);

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "stories-hub-page__facet-row");
        builder.AddAttribute(45, "role", "toolbar");
        builder.AddAttribute(46, "aria-label", L["StoriesHub_SortLabel"].Value);
        builder.AddAttribute(47, "data-testid", "stories-hub-sorts");
        builder.AddAttribute(48, CssScope);
        // Each sort chip keeps the current language and drops the page number, because
        // BuildFacetHref always targets the bare hub.
        foreach (var option in SortOptions)
        {
            builder.OpenComponent<FilterChip>(49);
            builder.AddComponentParameter(50, "Label", option.Label);
            // Both sides are normalized, so the null key is selected for newest-first and for an
            // unrecognised sort token.
            builder.AddComponentParameter(51, "Selected", NormalizedSort == option.Key);
            builder.AddComponentParameter(52, "Href", BuildFacetHref(option.Key, NormalizedLang));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "stories-hub-page__facet-row");
        builder.AddAttribute(55, "role", "toolbar");
        builder.AddAttribute(56, "aria-label", L["StoriesHub_LanguageLabel"].Value);
        builder.AddAttribute(57, "data-testid", "stories-hub-languages");
        builder.AddAttribute(58, CssScope);
        foreach (var option in LanguageOptions)
        {
            builder.OpenComponent<FilterChip>(59);
            builder.AddComponentParameter(60, "Label", option.Label);
            builder.AddComponentParameter(61, "Selected", NormalizedLang == option.Key);
            // Language chips keep the current sort; the null option links without a lang
            // parameter, which clears the language filter.
            builder.AddComponentParameter(62, "Href", BuildFacetHref(NormalizedSort, option.Key));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The clear link goes to the bare path, removing both facets and the page number at once.
        if (HasActiveFacets)
        {
            builder.OpenElement(63, "a");
            builder.AddAttribute(64, "class", "stories-hub-page__facet-clear");
            builder.AddAttribute(65, "href", BasePath);
            builder.AddAttribute(66, "data-testid", "stories-hub-clear-facets");
            builder.AddAttribute(67, CssScope);
            builder.AddContent(68, L["StoriesHub_ClearFilters"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(70, "section");
        builder.AddAttribute(71, "class", "stories-hub-page__results");
        builder.AddAttribute(72, "aria-label", L["StoriesHub_HeroTitle"].Value);
        builder.AddAttribute(73, CssScope);
        // Three mutually exclusive states: loading spinner, empty state when a load returned
        // nothing or failed transiently, otherwise the grid.
        if (_isLoading)
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "stories-hub-page__loading");
            builder.AddAttribute(76, "role", "status");
            builder.AddAttribute(77, "data-testid", "stories-hub-loading");
            builder.AddAttribute(78, CssScope);
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "os-spinner");
            builder.AddAttribute(81, CssScope);
            builder.CloseElement();
            builder.OpenElement(82, "p");
            builder.AddAttribute(83, CssScope);
            builder.AddContent(84, L["StoriesHub_Loading"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_items.Count == 0)
        {
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "data-testid", "stories-hub-empty");
            builder.AddAttribute(87, CssScope);
            builder.OpenComponent<EmptyState>(88);
            builder.AddComponentParameter(89, "Title", L["StoriesHub_Empty_Title"].Value);
            builder.AddComponentParameter(90, "Description", L["StoriesHub_Empty_Body"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "stories-hub-page__grid");
            builder.AddAttribute(93, "data-testid", "stories-hub-grid");
            builder.AddAttribute(94, CssScope);
            foreach (var story in _items)
            {
                builder.OpenComponent<StoryCard>(95);
                builder.AddComponentParameter(96, "Id", story.Id);
                builder.AddComponentParameter(97, "Slug", story.Slug);
                builder.AddComponentParameter(98, "Title", story.Title);
                builder.AddComponentParameter(99, "AuthorName", story.AuthorName);
                builder.AddComponentParameter(100, "AuthorSlug", story.AuthorSlug);
                builder.AddComponentParameter(101, "CoverUrl", story.CoverUrl);
                builder.AddComponentParameter(102, "Rating", story.Rating);
                builder.AddComponentParameter(103, "ReviewCount", story.ReviewCount);
                builder.AddComponentParameter(104, "ChapterCount", story.ChapterCount);
                builder.AddComponentParameter(105, "IsSerialized", story.IsSerialized);
                builder.AddComponentParameter(106, "IsAiGenerated", story.IsAiGenerated);
                builder.AddComponentParameter(107, "Category", story.Category);
                builder.AddComponentParameter(108, "HasAudio", story.HasAudio);
                builder.AddComponentParameter(109, "MinAge", story.MinAge);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // With one page or fewer no pager is drawn, which also covers failed loads where
        // _totalPages is reset to 1.
        if (_totalPages > 1)
        {
            builder.OpenElement(110, "nav");
            builder.AddAttribute(111, "class", "stories-hub-page__pager");
            builder.AddAttribute(112, "aria-label", L["StoriesHub_PagerLabel"].Value);
            builder.AddAttribute(113, "data-testid", "stories-hub-pager");
            builder.AddAttribute(114, CssScope);
            if (PrevPageHref != null)
            {
                builder.OpenElement(115, "a");
                builder.AddAttribute(116, "class", "os-btn os-btn-ghost");
                builder.AddAttribute(117, "href", PrevPageHref);
                builder.AddAttribute(118, "rel", "prev");
                builder.AddAttribute(119, "data-testid", "stories-hub-prev");
                builder.AddAttribute(120, CssScope);
                builder.AddContent(121, L["StoriesHub_Previous"].Value);
                builder.CloseElement();
            }
            builder.OpenElement(122, "span");
            builder.AddAttribute(123, "class", "stories-hub-page__pager-status");
            builder.AddAttribute(124, CssScope);
            // The localized format receives the current and total page numbers as arguments, so
            // the resource string decides their order.
            builder.AddContent(125, L["StoriesHub_PageOf", CurrentPage, _totalPages].Value);
            builder.CloseElement();
            if (NextPageHref != null)
            {
                builder.OpenElement(126, "a");
                builder.AddAttribute(127, "class", "os-btn os-btn-ghost");
                builder.AddAttribute(128, "href", NextPageHref);
                builder.AddAttribute(129, "rel", "next");
                builder.AddAttribute(130, "data-testid", "stories-hub-next");
                builder.AddAttribute(131, CssScope);
                builder.AddContent(132, L["StoriesHub_Next"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes before initializing the filter service, so a change raised during initialization
    /// is still seen; Dispose removes this handler.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        AiFilter.OnChanged += HandleAiFilterChanged;
        await AiFilter.InitializeAsync(CancellationToken.None);
    }

    /// <summary>
    /// Called on first render and whenever the route or query parameters change; the key check
    /// skips reloads when nothing that affects the request changed.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var key = ComputeStateKey();
        if (key == _lastLoadedStateKey)
            return; // no-op parameter re-set for the same /stories?page&sort&lang state.

        await LoadAsync(key);
    }

    /// <summary>
    /// For example page 2, sort trending, English, AI hidden gives "2|trending|en|ai=True"; lang=en
    /// on an English UI yields the same key as no lang, because both send the same request.
    /// </summary>
    private string ComputeStateKey() =>
        $"{CurrentPage}|{NormalizedSort ?? ""}|{RequestLanguage}|ai={AiFilter.HideAiContent}";

    private async Task LoadAsync(string key)
    {
        _ = AuthState.IsLoggedIn;

        // The loading flag is cleared in finally, so an exception that is not transient still ends
        // the spinner but propagates, and it leaves the key unchanged so a later parameter set
        // tries again.
        _isLoading = true;
        try
        {
            // The all-stories slug is used with the normalized sort parsed into the API's sort
            // order; the AI argument is false when AI content is hidden and null otherwise.
            var paged = await ApiClient.GetStoriesByCategoryAsync(
                AllCatalogueSlug, CurrentPage, PageSize, StorySortOrderExtensions.ParseOrDefault(NormalizedSort),
                CancellationToken.None,
                RequestLanguage,
                false,
                AiFilter.HideAiContent ? false : (bool?)null,
                false);

            _items = paged.Items;
            _totalCount = paged.TotalCount;
            // A reported total of zero pages is raised to 1, keeping the pager hidden and page 1
            // in range for empty results.
            _totalPages = Math.Max(1, paged.TotalPages);
            _lastLoadedStateKey = key;
        }
        catch (Exception ex) when (TransientNetworkFailure.IsTransient(ex))
        {
            // Logged at information level rather than as an error; the page then shows the empty
            // state, with counts reset to match.
            Logger.LogInformation(ex,
                "Stories hub could not reach the API; rendering the empty state (page={Page} sort={Sort} lang={Lang}).",
                CurrentPage, NormalizedSort, RequestLanguage);
            _items = Array.Empty<StoryDto>();
            _totalCount = 0;
            _totalPages = 1;
            _lastLoadedStateKey = key;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// The service event can be raised outside a render cycle, so the work is marshalled through
    /// InvokeAsync and the returned task is discarded.
    /// </summary>
    private void HandleAiFilterChanged()
    {
        _ = InvokeAsync(async () =>
        {
            var key = ComputeStateKey();
            // Only a change in the AI-hiding flag, or another part of the key, triggers a reload;
            // repeated events with the same value are ignored.
            if (key == _lastLoadedStateKey)
                return;

            await LoadAsync(key);
            // Needed because this reload happens outside the lifecycle methods, which would
            // otherwise schedule the re-render themselves.
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        // Unsubscribing stops the service from invoking this handler, and from keeping a reference
        // to this component, after the page is removed.
        AiFilter.OnChanged -= HandleAiFilterChanged;
    }
}
