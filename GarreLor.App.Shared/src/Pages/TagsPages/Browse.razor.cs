/*
 * Blazor page that lists the first page of stories for the tag slug in its route. Startup
 * subscribes to the AI-content filter's change event, initializes the filter, then loads. Later
 * parameter sets reload only when the slug differs from the last one loaded. Filter changes reload
 * and re-render, and disposal removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.TagsPages;

/// <summary>
/// `/tag/{slug}` — the story listing for one tag (E-037).
/// </summary>
[Route("/tag/{Slug}")]
public partial class Browse : ComponentBase, IDisposable
{
    private const int PageSize = 48;

    [Inject] private IStringLocalizer<TagsResource> L { get; set; } = null!;
    [Inject] private ILogger<Browse> Logger { get; set; } = null!;
    [Inject] private IAiContentFilterService AiFilter { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private ICultureService CultureService { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;

    [Parameter] public string Slug { get; set; } = string.Empty;

    private bool _isLoading = true;
    private List<StoryDto> _items = new();
    private int _totalCount;
    private string? _lastLoadedSlug;

    /// <summary>
    /// Keeps the two-letter prefix, e.g. "de-AT" gives "de"; anything shorter falls back to "en".
    /// </summary>
    private string CurrentLanguage =>
        CultureService.CurrentCulture.Length >= 2
            ? CultureService.CurrentCulture[..2]
            : "en";

    private string HeroTitle => string.Format(L["Tag_HeroTitle"].Value, Slug);
    private string MetaDescription => string.Format(L["Tag_MetaDescription"].Value, Slug);
    private string PageTitle => string.Format(L["Tag_PageTitle"].Value, Slug);

    protected override async Task OnInitializedAsync()
    {
        AiFilter.OnChanged += HandleAiFilterChanged;
        await AiFilter.InitializeAsync();
        await LoadAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // The slug loaded in OnInitializedAsync is already recorded here, so the first parameter
        // pass does not fetch twice.
        if (_lastLoadedSlug != Slug)
        {
            await LoadAsync();
        }
    }

    private async Task LoadAsync()
    {
        _isLoading = true;

        try
        {
            var result = await ApiClient.GetStoriesByTagAsync(
                Slug,
                page: 1,
                pageSize: PageSize,
                language: CurrentLanguage,
                includeAi: AiFilter.HideAiContent ? false : null);

            _items = result.Items.ToList();
            _totalCount = result.TotalCount;
        }
        catch (Exception ex) when (TransientNetworkFailure.IsTransient(ex))
        {
            Logger.LogInformation(ex, "Tag browse for '{Slug}' could not reach the API.", Slug);
            _items = new List<StoryDto>();
            _totalCount = 0;
        }
        finally
        {
            // The slug is recorded even after a failed fetch, so the same slug is not retried on
            // later parameter sets.
            _lastLoadedSlug = Slug;
            _isLoading = false;
        }
    }

    /// <summary>The sidebar AI toggle changed: re-fetch with the new
    /// preference.</summary>
    private async void HandleAiFilterChanged()
    {
        // Runs on the renderer's context, and StateHasChanged is required because this reload
        // happens outside the lifecycle methods.
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        AiFilter.OnChanged -= HandleAiFilterChanged;
    }
}
