/*
 * Renders the signed-in user's favorite stories as a grid of story cards, or a sign-in prompt when
 * no one is signed in. The page reads the login flag from the injected auth state when it
 * initializes and fetches favorites through the API client. It re-reads both whenever the auth
 * state raises its change event. BuildRenderTree picks the sign-in branch or the content branch,
 * and the content branch shows a loading notice, an empty state or the grid, based on _isLoading
 * and _favorites. The subscription taken in OnInitializedAsync is removed in Dispose.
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

namespace GarreLor.App.Shared.Pages.Profile;

[Route("/profile/favorites")]
public class Favorites : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to each element this component renders itself, so styles
    /// scoped to this component match them; child components such as StoryCard do not receive it.
    /// </summary>
    private const string ScopeAttribute = "b-i4pmk8vofw";

    /// <summary>
    /// Replaced as a whole on each successful fetch or sign-out and never changed in place, so the
    /// render helpers always see a complete list.
    /// </summary>
    private List<StoryDto> _favorites = new();
    private bool _isLoggedIn;
    /// <summary>
    /// True only while a reload that shows the loading notice is running; pull-to-refresh reloads
    /// leave it false.
    /// </summary>
    private bool _isLoading;

    [Inject]
    private IStringLocalizer<ProfileResource> L { get; set; } = null!;

    [Inject]
    private IGarreLorApiClient ApiClient { get; set; } = null!;

    [Inject]
    private IAuthState AuthState { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed per source position and unique across the helper methods, because
    /// Blazor diffs renders by them; the Breadcrumb fragment uses 18 to 24, which is why the hero's
    /// next attribute jumps to 25. Keep them constant when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Favorites_PageTitle"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "favorites-page");
        builder.AddAttribute(6, "data-testid", "favorites-page");
        builder.AddAttribute(7, ScopeAttribute);

        // Reads the cached _isLoggedIn rather than AuthState, so this branch changes only after
        // initialization or the auth-change handler updates the field.
        if (!_isLoggedIn)
            BuildSignInPrompt(builder);
        else
            BuildFavoritesContent(builder);

        builder.CloseElement();
    }

    private void BuildSignInPrompt(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "favorites-page__unauthenticated");
        builder.AddAttribute(10, ScopeAttribute);
        builder.OpenComponent<LoginPrompt>(11);
        builder.AddComponentParameter(12, "Message", L["Favorites_SignInMessage"].Value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildFavoritesContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PullToRefresh>(13);
        // Passes false so a pull-to-refresh keeps the current grid on screen instead of switching
        // to the loading notice while the request runs.
        builder.AddComponentParameter(14, "OnRefresh", EventCallback.Factory.Create(this, () => ReloadFavoritesAsync(false)));
        builder.CloseComponent();

        builder.OpenComponent<PageHero>(15);
        builder.AddComponentParameter(16, "Title", L["Favorites_Title"].Value);
        builder.AddAttribute(17, "Breadcrumb", (RenderFragment)BuildBackLink);
        builder.AddAttribute(25, "Actions", (RenderFragment)BuildCountBadge);
        builder.CloseComponent();

        // Loading is checked before the empty list, so during a first load the loading text shows
        // rather than briefly the empty state.
        if (_isLoading)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "favorites-page__empty");
            builder.AddAttribute(34, "role", "status");
            builder.AddAttribute(35, ScopeAttribute);
            builder.OpenElement(36, "p");
            builder.AddAttribute(37, ScopeAttribute);
            builder.AddContent(38, L["Favorites_Loading"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_favorites.Count == 0)
        {
            builder.OpenComponent<EmptyState>(39);
            builder.AddComponentParameter(40, "Title", L["Favorites_Empty"].Value);
            builder.AddAttribute(41, "Action", (RenderFragment)BuildBrowseButton);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "favorites-page__grid");
            builder.AddAttribute(49, "data-testid", "favorites-grid");
            builder.AddAttribute(50, ScopeAttribute);
            foreach (var story in _favorites)
                BuildStoryCard(builder, story);
            builder.CloseElement();
        }
    }

    private void BuildBackLink(RenderTreeBuilder builder)
    {
        builder.OpenElement(18, "a");
        builder.AddAttribute(19, "class", "page-hero__back");
        builder.AddAttribute(20, "href", "/profile");
        builder.AddAttribute(21, "data-testid", "favorites-back");
        builder.AddAttribute(22, ScopeAttribute);
        builder.AddMarkupContent(23, "← ");
        builder.AddContent(24, L["Favorites_BackToProfile"].Value);
        builder.CloseElement();
    }

    private void BuildCountBadge(RenderTreeBuilder builder)
    {
        // Read at render time: with three stories the badge shows 3 and the label reads 3 favorite
        // stories.
        var count = _favorites.Count;
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "favorites-page__count os-badge");
        builder.AddAttribute(28, "aria-label", $"{count} favorite stories");
        builder.AddAttribute(29, "data-testid", "favorites-count");
        builder.AddAttribute(30, ScopeAttribute);
        builder.AddContent(31, count);
        builder.CloseElement();
    }

    private void BuildBrowseButton(RenderTreeBuilder builder)
    {
        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "class", "os-btn os-btn-dark");
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/home")));
        builder.AddAttribute(45, ScopeAttribute);
        builder.AddContent(46, L["Favorites_Browse"].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// Static because it only maps DTO fields to StoryCard parameters; every card reuses sequence
    /// numbers 51 to 65, which Blazor allows for repeated content in a loop.
    /// </summary>
    private static void BuildStoryCard(RenderTreeBuilder builder, StoryDto story)
    {
        builder.OpenComponent<StoryCard>(51);
        builder.AddComponentParameter(52, "Id", story.Id);
        builder.AddComponentParameter(53, "Slug", story.Slug);
        builder.AddComponentParameter(54, "Title", story.Title);
        builder.AddComponentParameter(55, "AuthorName", story.AuthorName);
        builder.AddComponentParameter(56, "AuthorSlug", story.AuthorSlug);
        builder.AddComponentParameter(57, "CoverUrl", story.CoverUrl);
        builder.AddComponentParameter(58, "Rating", story.Rating);
        builder.AddComponentParameter(59, "ReviewCount", story.ReviewCount);
        builder.AddComponentParameter(60, "ChapterCount", story.ChapterCount);
        builder.AddComponentParameter(61, "IsSerialized", story.IsSerialized);
        builder.AddComponentParameter(62, "IsAiGenerated", story.IsAiGenerated);
        builder.AddComponentParameter(63, "Category", story.Category);
        builder.AddComponentParameter(64, "HasAudio", story.HasAudio);
        builder.AddComponentParameter(65, "MinAge", story.MinAge);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        _isLoggedIn = AuthState.IsLoggedIn;
        // Subscribed before the first load, so a sign-in or sign-out during that load still
        // reaches the handler.
        AuthState.OnAuthChanged += HandleAuthChanged;

        if (_isLoggedIn)
            await ReloadFavoritesAsync();
    }

    private async Task ReloadFavoritesAsync(bool showSkeleton = true)
    {
        // The explicit StateHasChanged renders the loading notice before the request is awaited,
        // which matters when called from the auth-change handler, where no automatic render
        // follows the await.
        if (showSkeleton)
        {
            _isLoading = true;
            StateHasChanged();
        }

        try
        {
            var list = await ApiClient.GetMyFavoritesAsync();
            // The list is copied only after the request succeeds, so a failed request leaves the
            // earlier favorites in place.
            _favorites = list.ToList();
        }
        finally
        {
            // Reset even when the request throws, so the loading notice cannot stick; the
            // exception itself still reaches the caller.
            _isLoading = false;
        }
    }

    /// <summary>
    /// This is an event handler, so it is async void. The notification may arrive outside the
    /// renderer's context, which is why the reload and the re-render go through InvokeAsync.
    /// </summary>
    private async void HandleAuthChanged()
    {
        await InvokeAsync(async () =>
        {
            // Re-read from AuthState inside the renderer's context, since the event passes no
            // arguments to the handler.
            _isLoggedIn = AuthState.IsLoggedIn;
            if (_isLoggedIn)
            {
                try
                {
                    await ReloadFavoritesAsync();
                }
                catch (Exception)
                {
                    // The previous list stays on screen when the request fails.
                }
            }
            else
                _favorites = new List<StoryDto>();

            // One render covers both outcomes: after sign-in it shows the reloaded list, or the
            // kept list if the request failed; after sign-out it shows the sign-in prompt with the
            // list emptied, so no earlier user's stories remain in memory.
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        // Unsubscribing stops the auth state from holding this component and calling
        // StateHasChanged on it after it has left the page.
        AuthState.OnAuthChanged -= HandleAuthChanged;
    }
}
