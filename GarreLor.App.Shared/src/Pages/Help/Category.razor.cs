using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities.Support;

namespace GarreLor.App.Shared.Pages.Help;

public partial class Category
{
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IStringLocalizer<HelpResource> H { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Parameter] public string Slug { get; set; } = "";

    private HelpCategoryWithArticlesResponse? _data;
    private bool _loading = true;
    private bool _denied;
    private RequiredAudience _deniedAudience = RequiredAudience.Management;
    // SSR hydration paints the same component twice (once during prerender,
    // once after hydration). URL-anchored network work would fire twice on
    // a cold cache, so pin the work to the slug we already fetched.
    private string? _publicFetchedSlug;
    private Task<HelpCategoryWithArticlesResponse?>? _publicFetch;
    // Slug waiting for the staff-path fetch after a signed-in public miss; null when none is due.
    private string? _staffFetchSlug;

    protected override async Task OnParametersSetAsync()
    {
        // Parameters are set again on hydration and re-renders; the same slug must not refetch.
        if (_publicFetchedSlug == Slug)
        {
            return;
        }
        _publicFetchedSlug = Slug;
        _loading = true;
        // Clear a denial from the previous slug so it cannot hide the new category.
        _denied = false;
        _staffFetchSlug = null;

        // Try the public path first — without this, every prerender of a
        // category page for a logged-out visitor would 401.
        _publicFetch = ApiClient.GetHelpCategoryArticlesAsync(Slug);
        _data = await _publicFetch;
        if (_data is not null)
        {
            _loading = false;
            return;
        }

        // Public path returned null. If the user is not logged in the slug
        // is genuinely not findable from the public surface — flip the
        // host's 404 signal so SSR can emit a real 404 for crawlers.
        if (AuthState.IsLoggedIn)
        {
            _staffFetchSlug = Slug;
        }
        else
        {
            _loading = false;
            Navigation.NotFound();
        }
    }

    /// <summary>
    /// Staff lookup runs only after an interactive render that follows a signed-in public miss, so
    /// prerender never calls it, and a later slug change that misses publicly is retried too. It
    /// is skipped once public data exists.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_staffFetchSlug is null)
        {
            return;
        }
        var slug = _staffFetchSlug;
        _staffFetchSlug = null;
        if (_data is not null || (_publicFetch is not null && await _publicFetch is not null))
        {
            return;
        }
        if (AuthState.IsLoggedIn)
        {
            try
            {
                var staffData = await ApiClient.GetStaffHelpCategoryArticlesAsync(slug);
                if (slug != _publicFetchedSlug) return;
                _data = staffData;
            }
            catch (HelpAccessDeniedException)
            {
                if (slug != _publicFetchedSlug) return;
                // A denied staff lookup replaces the whole page with the no-access notice; _data
                // stays null.
                _denied = true;
                _deniedAudience = RequiredAudience.Management;
            }
        }
        _loading = false;
        StateHasChanged();
    }
}
