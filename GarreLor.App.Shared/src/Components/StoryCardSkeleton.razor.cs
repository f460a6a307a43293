/*
 * Renders a fixed placeholder shaped like a story card: a cover block and a body with category,
 * two title lines, author and rating blocks. All of it is hidden from assistive technology.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Components;

public class StoryCardSkeleton : ComponentBase
{
    /// <summary>
    /// The markup is a constant with the scope attribute written on every element, and the line
    /// breaks between elements are only whitespace in the output.
    /// </summary>
    private const string Markup =
        "<div class=\"story-card-skeleton\" data-testid=\"story-card-skeleton\" aria-hidden=\"true\" b-2ze0menore>" +
        "<div class=\"story-card-skeleton__cover os-skeleton\" b-2ze0menore></div>\r\n    " +
        "<div class=\"story-card-skeleton__body\" b-2ze0menore>" +
        "<div class=\"story-card-skeleton__line os-skeleton story-card-skeleton__category\" b-2ze0menore></div>\r\n        " +
        "<div class=\"story-card-skeleton__line os-skeleton story-card-skeleton__title\" b-2ze0menore></div>\r\n        " +
        "<div class=\"story-card-skeleton__line os-skeleton story-card-skeleton__title story-card-skeleton__title--short\" b-2ze0menore></div>\r\n        " +
        "<div class=\"story-card-skeleton__line os-skeleton story-card-skeleton__author\" b-2ze0menore></div>\r\n        " +
        "<div class=\"story-card-skeleton__rating os-skeleton\" b-2ze0menore></div></div></div>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The skeleton has no parameters or state, so every render emits this same single markup
        // frame.
        builder.AddMarkupContent(0, Markup);
    }
}
