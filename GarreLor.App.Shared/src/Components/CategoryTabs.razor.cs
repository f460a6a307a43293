/*
 * Renders a row of category pills in one of two modes, picked on each render by whether HrefFor is
 * set. With HrefFor, each category becomes a navigation link and the active one is marked as the
 * current page. Without it, the row is an ARIA tablist of buttons that report a click through
 * OnCategorySelected. In both modes the component does not change ActiveCategory itself: the
 * parent must update that parameter after a selection for the highlight to move. Tooltips are
 * optional and are looked up per category name.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Category nav pills. Renders a flat list of category names with active-state highlight,
/// as links when HrefFor is set and as tab buttons otherwise.
/// </summary>
public class CategoryTabs : ComponentBase
{
    private const string CssScope = "b-6mhtt8yw9t";

    [Inject]
    private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    [Parameter, EditorRequired]
    public List<string> Categories { get; set; } = new();

    [Parameter]
    public string ActiveCategory { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> OnCategorySelected { get; set; }

    [Parameter]
    public IReadOnlyDictionary<string, string>? Tooltips { get; set; }

    [Parameter]
    public Func<string, string>? HrefFor { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Link mode returns early, so only one of the two markups is ever rendered. The two
        // branches use separate sequence numbers so the renderer's diff can tell them apart.
        if (HrefFor is not null)
        {
            __builder.OpenElement(0, "nav");
            __builder.AddAttribute(1, "class", "category-tabs category-tabs--v2");
            __builder.AddAttribute(2, "aria-label", L["Component_CategoriesLabel"].Value);
            __builder.AddAttribute(3, CssScope);

            foreach (var category in Categories)
            {
                // String == is an ordinal, case-sensitive comparison, so "Horror" does not match
                // an ActiveCategory of "horror".
                var isActive = category == ActiveCategory;
                var tooltip = GetTooltip(category);
                // The tooltip is appended to the accessible name. For example, "Horror" with the
                // tooltip "Scary tales" gives "Horror — Scary tales", and with no tooltip it gives
                // just "Horror".
                var ariaLabel = category + (string.IsNullOrEmpty(tooltip) ? "" : " — " + tooltip);

                __builder.OpenElement(4, "a");
                __builder.AddAttribute(5, "class", "category-tabs__tab " + (isActive ? "category-tabs__tab--active" : ""));
                __builder.AddAttribute(6, "href", HrefFor(category));
                __builder.AddAttribute(7, "data-tooltip", tooltip);
                __builder.AddAttribute(8, "aria-label", ariaLabel);
                // A null value leaves aria-current off the element, so only the active link
                // carries aria-current="page".
                __builder.AddAttribute(9, "aria-current", isActive ? "page" : null);
                __builder.AddAttribute(10, CssScope);
                __builder.AddContent(11, category);
                __builder.CloseElement();
            }

            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "category-tabs category-tabs--v2");
        __builder.AddAttribute(14, "role", "tablist");
        __builder.AddAttribute(15, "aria-label", L["Component_CategoriesLabel"].Value);
        __builder.AddAttribute(16, CssScope);

        foreach (var category in Categories)
        {
            var isActive = category == ActiveCategory;
            var tooltip = GetTooltip(category);
            var ariaLabel = category + (string.IsNullOrEmpty(tooltip) ? "" : " — " + tooltip);

            __builder.OpenElement(17, "button");
            __builder.AddAttribute(18, "type", "button");
            __builder.AddAttribute(19, "role", "tab");
            __builder.AddAttribute(20, "class", "category-tabs__tab " + (isActive ? "category-tabs__tab--active" : ""));
            // bool.ToString() yields "True" or "False", so it is lowercased to the "true" or
            // "false" that ARIA expects.
            __builder.AddAttribute(21, "aria-selected", isActive.ToString().ToLowerInvariant());
            __builder.AddAttribute(22, "data-tooltip", tooltip);
            __builder.AddAttribute(23, "aria-label", ariaLabel);
            // Each foreach iteration has its own category variable, so every button's lambda
            // reports its own category.
            __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSelect(category)));
            __builder.AddAttribute(25, CssScope);
            __builder.AddContent(26, category);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    private async System.Threading.Tasks.Task HandleSelect(string category)
    {
        // If the parent never set OnCategorySelected, the default callback has no delegate and the
        // click completes without effect.
        await OnCategorySelected.InvokeAsync(category);
    }

    /// <summary>
    /// Returns an empty string when there is no dictionary or no entry, which the callers treat as
    /// "no tooltip" when building the aria-label.
    /// </summary>
    private string GetTooltip(string category)
        => Tooltips is not null && Tooltips.TryGetValue(category, out var text) ? text : string.Empty;
}
