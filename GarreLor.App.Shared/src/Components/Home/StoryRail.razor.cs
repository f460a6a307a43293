using Microsoft.AspNetCore.Components;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.Home;

public partial class StoryRail : ComponentBase
{
    /// <summary>
    /// Returns a story's <c>(ProgressPercent, Completed)</c> or
    /// <c>null</c>. Threaded straight through to each <see cref="StoryCard"/> so
    /// every rail surface (home + category) can overlay the same hairline (§9.0
    /// D4a). The page passes a delegate over its already-loaded progress map, so
    /// no per-rail fetch.
    /// </summary>
    [Parameter]
    public Func<int, (int ProgressPercent, bool Completed)?>? ReadingProgressLookup { get; set; }

    /// <summary>
    /// Passed straight to Carousel; this class never raises it.
    /// </summary>
    [Parameter]
    public EventCallback OnFirstInteraction { get; set; }

    [Parameter, EditorRequired]
    public string Title { get; set; } = "";

    [Parameter]
    public string? ActionText { get; set; }

    [Parameter]
    public EventCallback OnAction { get; set; }

    /// <summary>
    /// An empty list renders nothing at all, not even the header.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<StoryDto> Stories { get; set; } = Array.Empty<StoryDto>();
}
