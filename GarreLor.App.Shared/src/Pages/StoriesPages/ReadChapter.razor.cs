using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Bookmark / deep-link entry for a specific instalment: <c>/stories/{slug}/read/chapter/{chapterId}</c>.
/// Resolves the story, then redirects to the read path that <c>InstallmentDeepLink</c> resolves
/// for this chapter.
///
/// An empty slug redirects home. A failed story fetch, or a story withheld behind the age gate,
/// falls back to the story detail page; a story that is neither found nor gated is a 404.
/// </summary>
[Route("/stories/{Slug}/read/chapter/{ChapterId:int}")]
public class ReadChapter : ComponentBase
{
    [Parameter] public string Slug { get; set; } = string.Empty;
    [Parameter] public int ChapterId { get; set; }

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private ILogger<ReadChapter> Logger { get; set; } = null!;

    protected override async Task OnParametersSetAsync()
    {
        // Whitespace-only slugs also go home; replace: true keeps the dead link out of history.
        if (string.IsNullOrWhiteSpace(Slug))
        {
            Navigation.NavigateTo("/", forceLoad: false, replace: true);
            return;
        }

        // The slug is escaped so characters such as '/' or '?' cannot change the target path; e.g.
        // "a b" becomes "/stories/a%20b".
        var storyPath = "/stories/" + Uri.EscapeDataString(Slug);

        var fetchFaulted = false;
        GarreLor.Shared.DTOs.StoryDetailDto? story;
        try
        {
            story = await ApiClient.GetStoryBySlugAsync(Slug);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The story fetch could not complete (transport fault, an unparseable body, or a
            // server error), so this deep-link entry FALLS BACK to the story detail page rather
            // than a stranded blank route. Cancellation still propagates so a disconnected render
            // is not treated as a failure.
            Logger.LogWarning(ex,
                "Instalment deep-link story fetch failed for slug={Slug} chapterId={ChapterId}; falling back to the story page.",
                Slug, ChapterId);
            story = null;
            fetchFaulted = true;
        }

        if (story is null)
        {
            // A gated story also returns null here — probe the age gate so such a story
            // redirects to the story page instead of 404-ing.
            var probe = fetchFaulted
                ? null
                : await ApiClient.GetStoryAgeGateAsync(null, Slug);
            if (fetchFaulted || probe is not null)
            {
                // Genuinely gated — the gate cannot be bypassed client-side. A transport FAULT also
                // lands here: the user falls back to the story page rather than a 404 on a
                // transient failure.
                Navigation.NavigateTo(storyPath, forceLoad: false, replace: true);
                return;
            }

            // Reached only when the fetch succeeded, returned null, and the gate probe also
            // returned null.
            Navigation.NotFound();
            return;
        }

        // Every redirect here uses replace: true so this entry route never sits in history and
        // Back does not loop into it.
        Navigation.NavigateTo(
            InstallmentDeepLink.ResolveChapterReadPath(story, ChapterId),
            forceLoad: false,
            replace: true);
    }
}
