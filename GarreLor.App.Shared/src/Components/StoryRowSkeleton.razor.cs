/*
 * Renders a loading placeholder: a section announced to assistive tech as a busy status with a
 * localized label, an optional title bar, and a scroll row holding CardCount StoryCardSkeleton
 * children, each inside a scroll-row__item wrapper. Nothing is interactive and no state is kept
 * between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Horizontal skeleton placeholder mirroring <see cref="StoryRow"/> dimensions — eyebrow, title bar and a handful of upcoming-card rectangles. Used while Home is still loading the first payload.
/// </summary>
public class StoryRowSkeleton : ComponentBase
{
    /// <summary>
    /// Valueless attribute added to each rendered element, including the inline title markup, so
    /// the selectors of the component's isolated stylesheet match them.
    /// </summary>
    private const string ScopeId = "b-fsivbbw2le";

    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    [Parameter] public bool ShowTitle { get; set; } = true;
    /// <summary>
    /// Zero or a negative value renders an empty scroll row, because the loop below runs no times.
    /// </summary>
    [Parameter] public int CardCount { get; set; } = 8;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "story-row-skeleton");
        builder.AddAttribute(2, "data-testid", "home-skeleton-row");
        builder.AddAttribute(3, "role", "status");
        builder.AddAttribute(4, "aria-busy", "true");
        builder.AddAttribute(5, "aria-label", L["Components_LoadingStories"].Value);
        builder.AddAttribute(6, ScopeId);
        if (ShowTitle)
        {
            builder.AddMarkupContent(7, "<div class=\"story-row-skeleton__title os-skeleton\" b-fsivbbw2le></div>");
        }
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "scroll-row");
        // The card row is hidden from assistive tech because the section's aria-label already
        // announces the loading state.
        builder.AddAttribute(10, "aria-hidden", "true");
        builder.AddAttribute(11, ScopeId);
        // Each pass reuses the same sequence numbers, since Blazor's diff expects them fixed per
        // source position rather than per item.
        for (var i = 0; i < CardCount; i++)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "scroll-row__item");
            builder.AddAttribute(14, ScopeId);
            builder.OpenComponent<StoryCardSkeleton>(15);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
