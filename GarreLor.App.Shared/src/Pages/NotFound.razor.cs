/*
 * Renders the /not-found page by building its render tree in code: an outer div wraps a PageHero
 * whose title, description and two action links use localized resource strings. The links lead to
 * the root page and to /search, and test ids mark the page and each link.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages;

[Route("/not-found")]
public class NotFound : ComponentBase
{
    /// <summary>
    /// Set by dependency injection before rendering; the null! only silences the nullable warning.
    /// </summary>
    [Inject] private IStringLocalizer<GeneralResource> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "not-found-v2");
        builder.AddAttribute(2, "data-testid", "not-found-page");

        builder.OpenComponent<PageHero>(3);
        // The cast turns the LocalizedString into its plain string value for the parameter.
        builder.AddComponentParameter(4, "Title", (string)L["General_NotFound"]);
        builder.AddComponentParameter(5, "Description", (string)L["General_NotFoundMessage"]);
        // The fragment gets its own builder, so its sequence numbers restart at 0.
        builder.AddComponentParameter(6, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(0, "a");
            actions.AddAttribute(1, "class", "os-btn os-btn-primary");
            actions.AddAttribute(2, "href", "/");
            actions.AddAttribute(3, "data-testid", "not-found-home-link");
            actions.AddContent(4, (string)L["General_NotFoundHomeLink"]);
            actions.CloseElement();

            // The newline puts whitespace between the two inline links, as markup would.
            actions.AddMarkupContent(5, "\n");

            actions.OpenElement(6, "a");
            actions.AddAttribute(7, "class", "os-btn os-btn-outline");
            actions.AddAttribute(8, "href", "/search");
            actions.AddAttribute(9, "data-testid", "not-found-search-link");
            actions.AddContent(10, (string)L["General_NotFoundSearchLink"]);
            actions.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
