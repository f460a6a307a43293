/*
 * Renders one category tile as a single link. It contains a decorative art slot, the name, an
 * optional story count and an optional descriptor. The count text is chosen between a singular and
 * a formatted plural resource, and the count and descriptor spans appear only when they have
 * values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// A single category tile for the browse grid.
/// </summary>
public class CategoryCard : ComponentBase
{
    private const string CssScope = "b-q5fxlk90sv";

    [Inject]
    private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    [Parameter, EditorRequired]
    public string Name { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Href { get; set; } = string.Empty;

    [Parameter]
    public int? StoryCount { get; set; }

    [Parameter]
    public string? Descriptor { get; set; }

    [Parameter]
    public RenderFragment? Art { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "a");
        __builder.AddAttribute(1, "class", "category-card");
        __builder.AddAttribute(2, "href", Href);
        __builder.AddAttribute(3, CssScope);

        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "category-card__art");
        // The art is hidden from assistive technology because the name inside the same link
        // already labels it.
        __builder.AddAttribute(6, "aria-hidden", "true");
        __builder.AddAttribute(7, CssScope);
        // A null Art fragment adds no content, but the empty art span is still rendered so the
        // layout keeps its slot.
        __builder.AddContent(8, Art);
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n    ");

        __builder.OpenElement(10, "span");
        __builder.AddAttribute(11, "class", "category-card__body");
        __builder.AddAttribute(12, CssScope);

        __builder.OpenElement(13, "span");
        __builder.AddAttribute(14, "class", "category-card__name");
        __builder.AddAttribute(15, CssScope);
        __builder.AddContent(16, Name);
        __builder.CloseElement();

        // The count line appears only when a value is supplied; null leaves out the span rather
        // than showing zero.
        if (StoryCount.HasValue)
        {
            // Exactly 1 uses the singular resource without formatting. Every other value,
            // including 0 and negatives, goes through the plural format, so 5 fills "{0}" in that
            // string and yields the five-story text.
            var countText = StoryCount.Value == 1
                ? L["CategoryCard_StoryCount_One"].Value
                : string.Format(L["CategoryCard_StoryCount"].Value, StoryCount.Value);

            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "category-card__count");
            __builder.AddAttribute(19, CssScope);
            __builder.AddContent(20, countText);
            __builder.CloseElement();
        }

        // Null and empty descriptors are skipped, but a whitespace-only descriptor is still
        // rendered.
        if (!string.IsNullOrEmpty(Descriptor))
        {
            __builder.OpenElement(21, "span");
            __builder.AddAttribute(22, "class", "category-card__descriptor");
            __builder.AddAttribute(23, CssScope);
            __builder.AddContent(24, Descriptor);
            __builder.CloseElement();
        }

        // The first close ends the body span and the second ends the anchor that wraps the whole
        // tile.
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
