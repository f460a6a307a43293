/*
 * Lays out categories as an accessible list and renders one CategoryCard per category, in the
 * order Categories supplies. Each card gets a name localized to the current two-letter language, a
 * link built from the escaped slug, and a story count looked up by category id. The
 * ResponsiveVisibleCount flag only adds a modifier class to the container.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Category browse grid. Renders each category as a card.
/// </summary>
public class CategoryBrowseGrid : ComponentBase
{
    private const string CssScope = "b-wygn84ot22";

    [Inject]
    private Services.ICultureService CultureService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    [Parameter, EditorRequired]
    public IReadOnlyList<CategoryDto> Categories { get; set; } = Array.Empty<CategoryDto>();

    [Parameter, EditorRequired]
    public IReadOnlyDictionary<int, int> StoryCounts { get; set; } = new Dictionary<int, int>();

    [Parameter]
    public bool ResponsiveVisibleCount { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "category-browse category-browse--v2"
            + (ResponsiveVisibleCount ? " category-browse--responsive-count" : ""));
        __builder.AddAttribute(2, "role", "list");
        __builder.AddAttribute(3, "aria-label", L["Component_BrowseCategories"].Value);
        __builder.AddAttribute(4, CssScope);

        foreach (var category in Categories)
        {
            // A category with no entry gets null, and CategoryCard then omits the count line
            // entirely. An entry of 0 is still passed through, so that card shows a zero count.
            int? storyCount = StoryCounts.TryGetValue(category.Id, out var count) ? count : null;

            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "role", "listitem");
            __builder.AddAttribute(7, CssScope);
            __builder.OpenComponent<CategoryCard>(8);
            // DisplayName receives the two-letter code from CurrentLanguage, for example "fr"
            // rather than "fr-CA".
            __builder.AddComponentParameter(9, "Name", category.DisplayName(CurrentLanguage));
            __builder.AddComponentParameter(10, "Href", "/category/" + Services.CategorySlugPath.EscapeSegments(category.Slug));
            __builder.AddComponentParameter(11, "StoryCount", storyCount);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// Takes the first two characters of the culture name, so "fr-CA" becomes "fr". Any culture
    /// string shorter than two characters, including an empty one, falls back to "en".
    /// </summary>
    private string CurrentLanguage =>
        CultureService.CurrentCulture.Length >= 2
            ? CultureService.CurrentCulture[..2]
            : "en";
}
