/*
 * Renders the analytics hub's sub-navigation as a nav of links, one per member of the given group,
 * and marks the link matching the current path as active. The nav element is captured into Strip,
 * and CurrentPath is read once per render; both come from the inherited tab-strip base.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Layout;

public class AnalyticsHubSubNav : AnalyticsTabStripBase
{
    [Parameter, EditorRequired] public AnalyticsHubGroup Group { get; set; } = null!;

    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = null!;

    protected override string ActiveTabSelector => ".analytics-hub-subnav__tab--active";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "nav");
        __builder.AddAttribute(1, "class", "analytics-hub-subnav");
        __builder.AddAttribute(2, "data-testid", "analytics-hub-subnav");
        __builder.AddAttribute(3, "aria-label", (L)[Group.LabelKey]);
        __builder.AddElementReferenceCapture(5, __value => Strip = __value);
        var path = CurrentPath();
        foreach (var link in Group.Members)
        {
            var active = link.Matches(path);
            __builder.OpenElement(6, "a");
            // Blazor omits an attribute whose value is null, so inactive links get no aria-current
            // and only the base tab class, with a trailing space.
            __builder.AddAttribute(7, "class", "analytics-hub-subnav__tab " + (active ? "analytics-hub-subnav__tab--active" : null));
            __builder.AddAttribute(8, "href", link.Href);
            __builder.AddAttribute(9, "aria-current", active ? "page" : null);
            __builder.AddContent(11, (L)[link.LabelKey]);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
