/*
 * Builds a page header through the render tree. An outer header element holds an optional
 * breadcrumb nav, then a content block, then an optional decorative art block. The content block
 * holds an optional eyebrow, the h1 title that is always rendered, an optional description and
 * optional actions. Each optional part is emitted only when its parameter is set, so an unset slot
 * leaves no empty wrapper behind. Every element carries the same scope attribute so the
 * component's isolated styles match it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Reusable page header (eyebrow + title + description + actions + optional
/// breadcrumb + atmospheric art slot). Text is passed in by the parent page
/// so every string stays a localized parent-page parameter.
/// </summary>
public class PageHero : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element below; the scoped stylesheet selectors rely
    /// on it, so a new element added without it gets none of those styles.
    /// </summary>
    private const string ScopeAttribute = "b-8h46helyd7";

    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    [Parameter] public string? Eyebrow { get; set; }

    [Parameter] public string? Description { get; set; }

    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>Optional atmospheric art slot (decorative SVG).</summary>
    [Parameter] public RenderFragment? Art { get; set; }

    /// <summary>Optional breadcrumb slot (e.g., &lt;PageBreadcrumbs/&gt;).</summary>
    [Parameter] public RenderFragment? Breadcrumb { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position, not per emitted element, so the diff can
        // match elements across renders; skipped optional blocks just leave gaps, and renumbering
        // or reusing a number would break that matching.
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "page-hero");
        builder.AddAttribute(2, ScopeAttribute);

        if (Breadcrumb is not null)
        {
            builder.OpenElement(3, "nav");
            builder.AddAttribute(4, "class", "page-hero__breadcrumb");
            builder.AddAttribute(5, "aria-label", "Breadcrumb");
            builder.AddAttribute(6, ScopeAttribute);
            builder.AddContent(7, Breadcrumb);
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "page-hero__content");
        builder.AddAttribute(10, ScopeAttribute);

        // Null and empty both skip the eyebrow, while whitespace-only text still renders a
        // paragraph.
        if (!string.IsNullOrEmpty(Eyebrow))
        {
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "page-hero__eyebrow");
            builder.AddAttribute(13, ScopeAttribute);
            builder.AddContent(14, Eyebrow);
            builder.CloseElement();
        }

        builder.OpenElement(15, "h1");
        builder.AddAttribute(16, "class", "page-hero__title");
        builder.AddAttribute(17, "data-testid", "page-hero-title");
        builder.AddAttribute(18, ScopeAttribute);
        // The title has no guard, so an empty Title still produces an h1 with no text.
        builder.AddContent(19, Title);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(Description))
        {
            builder.OpenElement(20, "p");
            builder.AddAttribute(21, "class", "page-hero__description");
            builder.AddAttribute(22, ScopeAttribute);
            builder.AddContent(23, Description);
            builder.CloseElement();
        }

        if (Actions is not null)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "page-hero__actions");
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddContent(27, Actions);
            builder.CloseElement();
        }

        // Closes the content div; the art block that follows is a sibling of the content, not a
        // child of it.
        builder.CloseElement();

        if (Art is not null)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "page-hero__art");
            builder.AddAttribute(30, "aria-hidden", "true");
            builder.AddAttribute(31, ScopeAttribute);
            builder.AddContent(32, Art);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
