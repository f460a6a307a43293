using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Layout;

/// <summary>
/// The analytics-hub bar: one tab per group of <see cref="AnalyticsHubGroups.All"/>, linking to the
/// group's primary destination, followed by the active group's sub-nav when it has more than one member.
/// </summary>
public class AnalyticsHubNav : AnalyticsTabStripBase
{
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = null!;

    protected override string ActiveTabSelector => ".analytics-hub-nav__tab--active";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var path = CurrentPath();
        __builder.OpenElement(0, "nav");
        __builder.AddAttribute(1, "class", "analytics-hub-nav");
        __builder.AddAttribute(2, "data-testid", "analytics-hub-nav");
        // The base class gets the strip element here; ActiveTabSelector names the tab to find
        // inside it.
        __builder.AddElementReferenceCapture(3, __value => Strip = __value);
        foreach (var group in AnalyticsHubGroups.All)
        {
            var active = group.Matches(path);
            __builder.OpenElement(4, "a");
            // Every tab shares sequence 4, so the group key is what keeps each anchor matched to
            // its group across renders.
            __builder.SetKey(group.Key);
            // Inactive tabs add null, which concatenates as an empty string.
            __builder.AddAttribute(5, "class", "analytics-hub-nav__tab " + (active ? "analytics-hub-nav__tab--active" : null));
            __builder.AddAttribute(6, "href", group.Primary.Href);
            // A null value leaves the attribute out, so only the active tab carries aria-current.
            __builder.AddAttribute(7, "aria-current", active ? "page" : null);
            __builder.AddContent(8, (L)[group.LabelKey]);
            __builder.CloseElement();
        }
        __builder.CloseElement();

        var activeGroup = AnalyticsHubGroups.ActiveGroup(path);
        // The sub-nav renders after the closing nav tag. It does not render with no active group
        // or with a group of one member.
        if (activeGroup is { HasSubNav: true })
        {
            __builder.OpenComponent<AnalyticsHubSubNav>(9);
            __builder.AddComponentParameter(10, nameof(AnalyticsHubSubNav.Group), activeGroup);
            __builder.CloseComponent();
        }
    }
}
