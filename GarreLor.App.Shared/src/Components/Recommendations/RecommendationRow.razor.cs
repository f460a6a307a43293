using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.Recommendations;

/// <summary>
/// Horizontal Recommendations row. Three modes today:
/// <list type="bullet">
///   <item><description><see cref="Mode"/>="me" — personalized recommendations for the current user (the <c>me</c> route).</description></item>
///   <item><description><see cref="Mode"/>="readers-also" — "Readers also enjoyed" for a source <see cref="StoryId"/> (the story detail page's Related section).</description></item>
///   <item><description><see cref="Mode"/>="popular" — popular recommendations.</description></item>
/// </list>
/// Renders nothing while loading and when there are no recommendations, so the page layout never
/// shows an empty row. Each card click records the <c>recommendation_clicked</c> analytics event
/// (and impressions for every card go through <see cref="Mode"/>-independent
/// <c>recommendation_shown</c> events fired after each successful load).
/// </summary>
public class RecommendationRow : ComponentBase, IDisposable
{
    [Inject] private IAiContentFilterService AiFilter { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    /// <summary>"me", "readers-also", or "popular". Required.</summary>
    [Parameter, EditorRequired] public string Mode { get; set; } = "me";

    /// <summary>Heading shown above the carousel. Defaults to "Stories you might like".</summary>
    [Parameter] public string Title { get; set; } = "Stories you might like";

    /// <summary>Source story id for "readers-also" mode. Ignored by "me".</summary>
    [Parameter] public int? StoryId { get; set; }

    /// <summary>Number of cards to request. Defaults to 10.</summary>
    [Parameter] public int Take { get; set; } = 10;

    private List<RecommendationDto> _items = new();

    private (string Mode, int? StoryId, int Take) _loadedKey;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var items = _items;
        if (items != null && items.Count > 0)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "reco-row");
            builder.AddAttribute(2, "data-testid", "reco-row-" + Mode);
            builder.AddAttribute(3, "b-qe5747mvf0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "reco-row__title");
            builder.AddAttribute(6, "b-qe5747mvf0");
            builder.AddContent(7, Title);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.OpenComponent<Carousel<RecoItem>>(9);
            // Built from _items rather than the local snapshot; Idx is the zero-based slot that
            // click analytics report, so the first card is slot 0.
            IReadOnlyList<RecoItem> carouselItems = _items.Select((r, i) => new RecoItem(r, i)).ToList();
            builder.AddComponentParameter(10, "Items", carouselItems);
            builder.AddComponentParameter(11, "AriaLabel", Title);
            RenderFragment<RecoItem> itemTemplate = pair => itemBuilder =>
            {
                itemBuilder.OpenElement(13, "div");
                itemBuilder.AddAttribute(14, "data-testid", "reco-card");
                itemBuilder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleClickedAsync(pair.Rec, pair.Idx)));
                itemBuilder.AddAttribute(16, "b-qe5747mvf0");
                itemBuilder.OpenComponent<StoryCard>(17);
                itemBuilder.AddComponentParameter(18, "Id", pair.Rec.StoryId);
                itemBuilder.AddComponentParameter(19, "Slug", pair.Rec.Slug);
                itemBuilder.AddComponentParameter(20, "Title", pair.Rec.Title);
                itemBuilder.AddComponentParameter(21, "AuthorName", pair.Rec.AuthorName ?? string.Empty);
                itemBuilder.AddComponentParameter(22, "CoverUrl", pair.Rec.CoverImageUrl ?? string.Empty);
                itemBuilder.AddComponentParameter(23, "Rating", (double)pair.Rec.Rating);
                itemBuilder.AddComponentParameter(24, "ReviewCount", pair.Rec.ReviewCount);
                itemBuilder.AddComponentParameter(25, "ChapterCount", pair.Rec.ChapterCount);
                itemBuilder.AddComponentParameter(26, "Category", pair.Rec.Category);
                itemBuilder.AddComponentParameter(27, "HasAudio", pair.Rec.HasAudio);
                itemBuilder.AddComponentParameter(28, "IsAiGenerated", pair.Rec.IsAiGenerated);
                itemBuilder.CloseComponent();
                itemBuilder.CloseElement();
            };
            builder.AddComponentParameter(12, "ItemTemplate", itemTemplate);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        _loadedKey = (Mode, StoryId, Take);
        AiFilter.OnChanged += HandleAiFilterChanged;
        await AiFilter.InitializeAsync();
        await LoadAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        var key = (Mode, StoryId, Take);
        if (_loadedKey != key)
        {
            _loadedKey = key;
            await LoadAsync();
        }
    }

    private async Task LoadAsync()
    {
        try
        {
            // When AI content is hidden the API gets false; otherwise null, so the filter argument
            // is left unset rather than forced to true.
            var skipAi = AiFilter.HideAiContent ? (bool?)false : null;
            var fetched = Mode switch
            {
                "readers-also" when StoryId.HasValue => await Api.GetReadersAlsoEnjoyedAsync(StoryId.Value, Take, default, skipAi),
                "me" => await Api.GetMyRecommendationsAsync(Take, default, skipAi),
                "popular" => await Api.GetPopularRecommendationsAsync(Take, default, skipAi),
                _ => new List<RecommendationDto>()
            };
            // The whole list is replaced, never merged, so a reload after a filter change drops
            // cards the new filter excludes.
            _items = fetched.ToList();
            if (_items.Count > 0)
            {
                // Fire-and-forget on the renderer's context; impressions never delay the load, and
                // their failures are swallowed in TryEmitShownAsync.
                _ = InvokeAsync(TryEmitShownAsync);
            }
        }
        catch
        {
            // Recommendations are non-critical. Never surface errors here —
            // the row simply stays empty so the page layout remains intact.
        }
    }

    /// <summary>
    /// async void because the event handler has no return; LoadAsync catches its own errors, so
    /// none escape here.
    /// </summary>
    private async void HandleAiFilterChanged()
    {
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            // Needed because a filter change is not a parameter change and would not trigger a
            // render by itself.
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        // Unsubscribing matters because the filter service can outlive this row and would
        // otherwise keep it alive and keep reloading it.
        AiFilter.OnChanged -= HandleAiFilterChanged;
    }

    private sealed record RecoItem(RecommendationDto Rec, int Idx);

    private async Task TryEmitShownAsync()
    {
        try
        {
            var items = _items
                .Select((rec, i) => new
                {
                    Id = rec.StoryId,
                    MetaJson = "{\"slot\":" + i + ",\"sourceStoryId\":" + (StoryId.HasValue ? StoryId.Value.ToString() : "null") + "}"
                }).ToArray();
            // One batched call covers every card, keyed by story id in current order.
            await JS.InvokeVoidAsync("garrelorAnalytics.recordEvents", "recommendation_shown", items);
        }
        catch
        {
            // Analytics is best-effort.
        }
    }

    private async Task HandleClickedAsync(RecommendationDto rec, int slot)
    {
        try
        {
            var meta = "{\"slot\":" + slot + ",\"sourceStoryId\":" + (StoryId.HasValue ? StoryId.Value.ToString() : "null") + "}";
            await JS.InvokeVoidAsync("garrelorAnalytics.recordEvent", "recommendation_clicked", new { Id = rec.StoryId, MetaJson = meta });
        }
        catch
        {
            // Analytics is best-effort.
        }
    }
}
