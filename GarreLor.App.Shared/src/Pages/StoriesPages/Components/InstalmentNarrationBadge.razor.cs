using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages.Components;

/// <summary>
/// Shows where one already-existing instalment stands in narration generation.
/// It renders nothing when the state is unknown — the absence of a badge is not
/// evidence that an instalment lacks audio.
/// </summary>
public class InstalmentNarrationBadge : ComponentBase
{
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;

    [Parameter, EditorRequired] public int ChapterId { get; set; }

    /// <summary>
    /// The server's answer for this chapter. There is intentionally no default
    /// that would let a caller accidentally render "not narrated" for an
    /// instalment whose state was never actually fetched.
    /// </summary>
    [Parameter, EditorRequired] public ChapterNarrationStatus Status { get; set; }

    /// <summary>
    /// Unavailable and any unlisted status map to null, which makes BuildRenderTree emit nothing at
    /// all.
    /// </summary>
    private string? Label => Status switch
    {
        ChapterNarrationStatus.Narrated => L["InstalmentNarration_BadgeNarrated"],
        ChapterNarrationStatus.Generating => L["InstalmentNarration_BadgeGenerating"],
        ChapterNarrationStatus.NotNarrated => L["InstalmentNarration_BadgeNotNarrated"],
        ChapterNarrationStatus.Failed => L["InstalmentNarration_BadgeFailed"],
        _ => null,
    };

    /// <summary>
    /// Generating and unknown statuses get no modifier, leaving only the base "os-badge" class.
    /// </summary>
    private string CssClass => Status switch
    {
        ChapterNarrationStatus.Narrated => "os-badge-success",
        ChapterNarrationStatus.Failed => "os-badge-error",
        ChapterNarrationStatus.NotNarrated => "os-badge-warning",
        _ => string.Empty,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var label = Label;
        // No badge is rendered for an unknown state, so its absence must not be read as "no
        // audio".
        if (label is null) return;

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "os-badge " + CssClass);
        builder.AddAttribute(2, "data-testid", $"write-chapter-audio-{ChapterId}");
        // The enum value is written as its name, so tests can match on the status text.
        builder.AddAttribute(3, "data-status", Status);
        builder.AddAttribute(4, "title", label);
        builder.AddContent(5, label);
        builder.CloseElement();
    }
}
