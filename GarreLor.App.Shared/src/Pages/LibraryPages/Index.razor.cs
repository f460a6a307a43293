/*
 * Renders a library page that lists the user's stories with their reading progress, narrowed by a
 * `filter` query value and built by hand in BuildRenderTree. Progress rows come from the
 * reading-progress service whether or not the user is signed in. Favourites and followed stories
 * come from the API only for a signed-in user on that filter, and are kept until the sign-in state
 * changes. Loads are keyed on sign-in state plus filter, and anonymous visitors get one more load
 * after the first render. Auth and progress events reload the data through InvokeAsync, and
 * Dispose unsubscribes both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.LibraryPages;

[Route("/my-library")]
public partial class Index : ComponentBase, IDisposable
{
    /// <summary>
    /// Filter values are the lowercase query-string tokens; ActiveFilter lowercases its input
    /// before anything compares against these.
    /// </summary>
    private const string FilterAll = "all";
    private const string FilterInProgress = "reading";
    private const string FilterFinished = "finished";
    private const string FilterFavorites = "favorites";
    private const string FilterFollowing = "following";
    /// <summary>
    /// The array order is the order the filter chips render in the nav.
    /// </summary>
    private static readonly string[] Filters =
    {
        FilterAll, FilterInProgress, FilterFinished,
        FilterFavorites, FilterFollowing
    };

    /// <summary>
    /// Starts as an empty list, not null, so counts and VisibleRows work before the first load
    /// finishes.
    /// </summary>
    private IReadOnlyList<StoryWithProgressDto> _progress = System.Array.Empty<StoryWithProgressDto>();
    /// <summary>
    /// Null means not fetched yet. LoadAsync fetches only while null, and HandleAuthChanged sets it
    /// back to null.
    /// </summary>
    private IReadOnlyList<StoryDto>? _favorites;
    private IReadOnlyList<StoryDto>? _following;
    private bool _isLoading = true;
    private bool _isLoggedIn;
    /// <summary>
    /// Set in OnAfterRenderAsync, so the local-data notice appears only from the second render on.
    /// </summary>
    private bool _hasRenderedOnce;
    /// <summary>
    /// Holds values such as "in|favorites" or "anon|all". A matching key makes OnParametersSetAsync
    /// skip reloading.
    /// </summary>
    private string? _loadedStateKey;

    [Inject] private IStringLocalizer<MyLibraryResource> L { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IReadingProgressService Progress { get; set; } = default!;
    [Inject] private IAudioPlayerState Player { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;

    // Canonical web URL so search engines consolidate the shelf (including its
    // different filter views) onto one route.
    private string CanonicalUrl => ShareUrls.BuildAbsoluteUrl("/my-library");

    [SupplyParameterFromQuery(Name = "filter")]
    public string? Filter { get; set; }

    /// <summary>
    /// The match ignores case: "Finished" becomes "finished". A missing or unknown value, including
    /// null, falls back to "all".
    /// </summary>
    private string ActiveFilter => Filters.Contains(Filter, StringComparer.OrdinalIgnoreCase)
        ? Filter!.ToLowerInvariant()
        : FilterAll;

    /// <summary>
    /// These two filters read server lists tied to an account; the others use only the progress
    /// service.
    /// </summary>
    private static bool RequiresAccount(string filter) => filter is FilterFavorites or FilterFollowing;

    /// <summary>
    /// Sequence numbers are fixed per source position, so loop bodies reuse the same numbers on
    /// every pass and rely on SetKey to tell rows apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Title", L["MyLibrary_PageTitle"].Value);
        builder.AddComponentParameter(2, "Description", L["MyLibrary_PageDescription"].Value);
        builder.AddComponentParameter(3, "PageUrl", CanonicalUrl);
        builder.AddComponentParameter(4, "RobotsDirective", "noindex,follow");
        builder.CloseComponent();

        builder.OpenComponent<PageTitle>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(8, L["MyLibrary_PageTitle"].Value);
        }));
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "library-page");
        builder.AddAttribute(12, "data-testid", "library-page");

        builder.OpenComponent<PageHero>(14);
        builder.AddComponentParameter(15, "Eyebrow", L["MyLibrary_HeroEyebrow"].Value);
        builder.AddComponentParameter(16, "Title", L["MyLibrary_PageTitle"].Value);
        builder.AddComponentParameter(17, "Description", L["MyLibrary_PageDescription"].Value);
        builder.CloseComponent();

        builder.OpenElement(19, "nav");
        builder.AddAttribute(20, "class", "library-page__filters");
        builder.AddAttribute(21, "aria-label", L["MyLibrary_Filter_Label"].Value);
        builder.AddAttribute(22, "data-testid", "library-filters");
        foreach (var filter in Filters)
        {
            builder.OpenComponent<FilterChip>(24);
            builder.AddComponentParameter(25, "Label", FilterLabel(filter));
            builder.AddComponentParameter(26, "Href", FilterHref(filter));
            builder.AddComponentParameter(27, "Selected", filter == ActiveFilter);
            builder.AddComponentParameter(28, "Count", FilterCount(filter));
            builder.AddComponentParameter(29, "data-testid", "library-filter-" + filter);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Shown only to anonymous users and only once _hasRenderedOnce is true.
        if (!_isLoggedIn && _hasRenderedOnce)
        {
            builder.OpenElement(30, "p");
            builder.AddAttribute(31, "class", "library-page__local-notice");
            builder.AddAttribute(32, "role", "note");
            builder.AddAttribute(33, "data-testid", "library-local-notice");
            builder.AddContent(35, L["MyLibrary_LocalNotice"].Value);
            builder.CloseElement();
        }

        // Checked before _isLoading, so an anonymous user on an account filter sees the sign-in
        // prompt rather than a loading message.
        if (RequiresAccount(ActiveFilter) && !_isLoggedIn)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "library-page__gate");
            builder.AddAttribute(38, "data-testid", "library-signin-gate");
            builder.OpenComponent<LoginPrompt>(40);
            builder.AddComponentParameter(41, "Message", AccountFilterMessage);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_isLoading)
        {
            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "library-page__status");
            builder.AddAttribute(44, "role", "status");
            builder.AddAttribute(45, "data-testid", "library-loading");
            builder.AddContent(47, L["MyLibrary_Loading"].Value);
            builder.CloseElement();
        }
        else if (VisibleRows.Count == 0)
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "data-testid", "library-empty");
            builder.OpenComponent<EmptyState>(51);
            builder.AddComponentParameter(52, "Title", EmptyTitle);
            builder.AddComponentParameter(53, "Description", EmptyBody);
            builder.AddAttribute(54, "Action", (RenderFragment)(action =>
            {
                action.OpenElement(55, "a");
                action.AddAttribute(56, "class", "os-btn os-btn--primary library-page__empty-action");
                action.AddAttribute(57, "href", "/stories");
                action.AddAttribute(58, "data-testid", "library-empty-browse");
                action.AddContent(60, BrowseLabel);
                action.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "library-page__rows");
            builder.AddAttribute(63, "data-testid", "library-rows");
            foreach (var row in VisibleRows)
            {
                builder.OpenComponent<LibraryStoryRow>(65);
                builder.AddComponentParameter(66, "Row", row);
                // The row passes back a story id, which PlayAsync hands to the audio player.
                builder.AddComponentParameter(67, "OnListenRequested", EventCallback.Factory.Create<int>(this, PlayAsync));
                // Keying by story id keeps each row component tied to its story when filtering
                // reorders or removes rows.
                builder.SetKey(row.Story.Id);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Takes the sign-in state once before the first parameter set. Both subscriptions are
        // removed in Dispose.
        _isLoggedIn = AuthState.IsLoggedIn;
        AuthState.OnAuthChanged += HandleAuthChanged;
        Progress.OnChanged += HandleProgressChanged;
    }

    protected override async Task OnParametersSetAsync()
    {
        _isLoggedIn = AuthState.IsLoggedIn;
        // For example, an anonymous user on ?filter=finished gives "anon|finished". Returning to
        // the same filter with the same sign-in state returns early without a load.
        var stateKey = (_isLoggedIn ? "in" : "anon") + "|" + ActiveFilter;
        if (stateKey == _loadedStateKey)
        {
            return;
        }

        _loadedStateKey = stateKey;
        await LoadAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        // Lets later renders show the local notice.
        _hasRenderedOnce = true;

        // Anonymous visitors get a second progress load here, after the first render.
        if (!_isLoggedIn)
        {
            await LoadAsync();
        }

        // Needed because OnAfterRenderAsync does not re-render by itself; without it the notice
        // and any newly loaded rows would not appear.
        StateHasChanged();
    }

    private async Task LoadAsync()
    {
        _isLoading = true;
        try
        {
            // Progress is fetched on every load. Favourites and following below are fetched at
            // most once per sign-in, and only for the filter that needs them.
            _progress = await Progress.GetAllForLibraryAsync();
            if (_isLoggedIn && ActiveFilter == FilterFavorites && _favorites is null)
            {
                _favorites = await ApiClient.GetMyFavoritesAsync();
            }

            if (_isLoggedIn && ActiveFilter == FilterFollowing && _following is null)
            {
                _following = await ApiClient.GetMyStorySubscriptionsAsync();
            }
        }
        finally
        {
            // Runs even if a fetch throws, so the page does not stay in the loading state. The
            // exception still propagates to the caller.
            _isLoading = false;
        }
    }

    /// <summary>
    /// "finished" counts a story done as either text or audio. Any other value, including "all",
    /// returns the full progress list.
    /// </summary>
    private IReadOnlyList<StoryWithProgressDto> VisibleRows => ActiveFilter switch
    {
        FilterInProgress => _progress.Where(IsInProgress).ToList(),
        FilterFinished => _progress.Where(r => r.IsCompleted || r.IsAudioCompleted).ToList(),
        FilterFavorites => WithProgress(_favorites),
        FilterFollowing => WithProgress(_following),
        _ => _progress
    };

    /// <summary>A progress row that is finished neither as text nor as audio.</summary>
    private static bool IsInProgress(StoryWithProgressDto row) => !row.IsCompleted && !row.IsAudioCompleted;

    /// <summary>
    /// Expects each story id at most once in _progress, since ToDictionary throws on duplicate
    /// keys. For example, with favourites 4 and 9 and progress only for 9, story 9 keeps its
    /// progress but takes the favourite's Story, while story 4 gets a fresh row with 0, false,
    /// DateTime.MinValue and null.
    /// </summary>
    private IReadOnlyList<StoryWithProgressDto> WithProgress(IReadOnlyList<StoryDto>? stories)
    {
        if (stories is null)
        {
            return System.Array.Empty<StoryWithProgressDto>();
        }

        var byId = _progress.ToDictionary(r => r.Story.Id);
        return stories.Select(story => byId.TryGetValue(story.Id, out var combined)
            ? combined with { Story = story }
            : new StoryWithProgressDto(story, 0, false, System.DateTime.MinValue, null)).ToList();
    }

    /// <summary>
    /// Gives null for favourites and following, whose lists may not be loaded. The other counts
    /// come straight from _progress.
    /// </summary>
    private int? FilterCount(string filter) => filter switch
    {
        FilterAll => _progress.Count,
        FilterInProgress => _progress.Count(IsInProgress),
        FilterFinished => _progress.Count(r => r.IsCompleted || r.IsAudioCompleted),
        _ => null
    };

    /// <summary>
    /// "all" maps to the bare route so it shares the canonical URL; every other filter adds its
    /// token as the query value.
    /// </summary>
    private string FilterHref(string filter) => filter == FilterAll ? "/my-library" : "/my-library?filter=" + filter;

    private string FilterLabel(string filter) => filter switch
    {
        FilterInProgress => L["MyLibrary_Filter_InProgress"].Value,
        FilterFinished => L["MyLibrary_Filter_Finished"].Value,
        FilterFavorites => L["MyLibrary_Filter_Favorites"].Value,
        FilterFollowing => L["MyLibrary_Filter_Following"].Value,
        _ => L["MyLibrary_Filter_All"].Value
    };

    /// <summary>
    /// Only reached for the two account filters, so anything other than following gets the
    /// favourites message.
    /// </summary>
    private string AccountFilterMessage => ActiveFilter == FilterFollowing
        ? L["MyLibrary_SignIn_Following"].Value
        : L["MyLibrary_SignIn_Favorites"].Value;

    private string EmptyTitle => ActiveFilter switch
    {
        FilterInProgress => L["MyLibrary_Empty_InProgress_Title"].Value,
        FilterFinished => L["MyLibrary_Empty_Finished_Title"].Value,
        FilterFavorites => L["MyLibrary_Empty_Favorites_Title"].Value,
        FilterFollowing => L["MyLibrary_Empty_Following_Title"].Value,
        _ => L["MyLibrary_Empty_All_Title"].Value
    };

    private string EmptyBody => ActiveFilter switch
    {
        FilterInProgress => L["MyLibrary_Empty_InProgress_Body"].Value,
        FilterFinished => L["MyLibrary_Empty_Finished_Body"].Value,
        FilterFavorites => L["MyLibrary_Empty_Favorites_Body"].Value,
        FilterFollowing => L["MyLibrary_Empty_Following_Body"].Value,
        _ => L["MyLibrary_Empty_All_Body"].Value
    };

    /// <summary>
    /// Only the "all" empty state gets its own action label; every filtered empty state uses the
    /// generic browse label.
    /// </summary>
    private string BrowseLabel => ActiveFilter == FilterAll
        ? L["MyLibrary_Empty_All_Action"].Value
        : L["MyLibrary_Empty_Browse"].Value;

    private async Task PlayAsync(int storyId)
    {
        await Player.LoadAndPlayAsync(storyId);
    }

    /// <summary>
    /// This is async void because it is an event handler. Clearing the key and both cached lists
    /// makes the next load refetch them for the new account. InvokeAsync runs the reload and
    /// re-render on the component's dispatcher.
    /// </summary>
    private async void HandleAuthChanged()
    {
        _isLoggedIn = AuthState.IsLoggedIn;
        _loadedStateKey = null;
        _favorites = null;
        _following = null;
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Refreshes only the progress rows. The favourites and following lists stay cached, and
    /// WithProgress merges them with the new progress on the next render.
    /// </summary>
    private async void HandleProgressChanged()
    {
        await InvokeAsync(async () =>
        {
            _progress = await Progress.GetAllForLibraryAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Unhooks both handlers so the services stop calling into a discarded component.
    /// </summary>
    public void Dispose()
    {
        AuthState.OnAuthChanged -= HandleAuthChanged;
        Progress.OnChanged -= HandleProgressChanged;
    }
}
