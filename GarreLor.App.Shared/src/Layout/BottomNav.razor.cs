/*
 * Renders a five-link bottom navigation bar by building the render tree by hand, and marks a link
 * active when its path is a prefix of the current base-relative URI. OnInitialized captures the
 * URI and subscribes to LocationChanged, whose handler stores each new location and queues a
 * re-render. Each render, RenderItem checks every link against that stored URI through ActiveClass
 * and FillFor. Dispose removes the subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Layout;

public class BottomNav : ComponentBase, IDisposable
{
    [Inject] IStringLocalizer<LayoutResource> L { get; set; } = default!;
    [Inject] NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Added as a bare attribute to every element built here; the same token also appears inside
    /// each icon markup string, so the raw SVG children carry it too.
    /// </summary>
    private const string ScopeId = "b-4daofnt44u";

    private const string HomeIcon =
        "<path d=\"M3 9l9-7 9 7v11a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2z\" b-4daofnt44u></path>\r\n            <polyline points=\"9 22 9 12 15 12 15 22\" b-4daofnt44u></polyline>";

    private const string DiscoverIcon =
        "<circle cx=\"11\" cy=\"11\" r=\"8\" b-4daofnt44u></circle>\r\n            <line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\" b-4daofnt44u></line>\r\n            <line x1=\"8\" y1=\"11\" x2=\"14\" y2=\"11\" b-4daofnt44u></line>\r\n            <line x1=\"11\" y1=\"8\" x2=\"11\" y2=\"14\" b-4daofnt44u></line>";

    private const string WriteIcon =
        "<path d=\"M11 4H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\" b-4daofnt44u></path>\r\n            <path d=\"M18.5 2.5a2.121 2.121 0 0 1 3 3L12 15l-4 1 1-4 9.5-9.5z\" b-4daofnt44u></path>";

    private const string LibraryIcon =
        "<path d=\"M19 21l-7-5-7 5V5a2 2 0 0 1 2-2h10a2 2 0 0 1 2 2z\" b-4daofnt44u></path>";

    private const string ProfileIcon =
        "<path d=\"M20 21v-2a4 4 0 0 0-4-4H8a4 4 0 0 0-4 4v2\" b-4daofnt44u></path>\r\n            <circle cx=\"12\" cy=\"7\" r=\"4\" b-4daofnt44u></circle>";

    /// <summary>
    /// Last known absolute URI; it is empty only until OnInitialized copies Navigation.Uri.
    /// </summary>
    private string _currentUri = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "bottom-nav bottom-nav--v2");
        builder.AddAttribute(2, "aria-label", "Main navigation");
        builder.AddAttribute(3, ScopeId);

        RenderItem(builder, 4, "/home", "", "Home", "bottom-nav-home", true, HomeIcon, "BottomNav_Home");
        builder.AddMarkupContent(5, "\r\n\r\n    ");
        RenderItem(builder, 6, "/category", "", "Discover stories", "bottom-nav-category", false, DiscoverIcon, "BottomNav_Discover");
        builder.AddMarkupContent(7, "\r\n\r\n    ");
        RenderItem(builder, 8, "/my-stories", "bottom-nav-item--write ", "My stories", "bottom-nav-my-stories", false, WriteIcon, "BottomNav_Write");
        builder.AddMarkupContent(9, "\r\n\r\n    ");
        RenderItem(builder, 10, "/my-library", "", "My library", "bottom-nav-my-library", true, LibraryIcon, "BottomNav_MyLibrary");
        builder.AddMarkupContent(11, "\r\n\r\n    ");
        RenderItem(builder, 12, "/profile", "", "Profile", "bottom-nav-profile", false, ProfileIcon, "BottomNav_Profile");

        builder.CloseElement();
    }

    private void RenderItem(RenderTreeBuilder builder, int sequence, string path, string modifier, string ariaLabel,
        string testId, bool fillWhenActive, string iconMarkup, string labelKey)
    {
        // The region gives each item its own sequence-number space, so the numbers 0 to 21 below
        // can be reused by every link without clashing when the tree is diffed.
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "a");
        // The modifier carries its own trailing space, so an active write link gets
        // "bottom-nav-item bottom-nav-item--write active" and an inactive plain link gets
        // "bottom-nav-item ".
        builder.AddAttribute(1, "class", "bottom-nav-item " + modifier + ActiveClass(path));
        builder.AddAttribute(2, "href", path);
        builder.AddAttribute(3, "aria-label", ariaLabel);
        builder.AddAttribute(4, "data-testid", testId);
        builder.AddAttribute(5, ScopeId);

        builder.OpenElement(6, "svg");
        builder.AddAttribute(7, "width", "22");
        builder.AddAttribute(8, "height", "22");
        builder.AddAttribute(9, "viewBox", "0 0 24 24");
        // Only items passed fillWhenActive (home and library) get a solid fill, and only while
        // their path is active; the rest stay outlined.
        builder.AddAttribute(10, "fill", fillWhenActive ? FillFor(path) : "none");
        builder.AddAttribute(11, "stroke", "currentColor");
        builder.AddAttribute(12, "stroke-width", "2");
        builder.AddAttribute(13, "stroke-linecap", "round");
        builder.AddAttribute(14, "stroke-linejoin", "round");
        builder.AddAttribute(15, "aria-hidden", "true");
        builder.AddAttribute(16, ScopeId);
        builder.AddMarkupContent(17, iconMarkup);
        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n        ");

        builder.OpenElement(19, "span");
        builder.AddAttribute(20, ScopeId);
        // The visible label is looked up by resource key, while the aria-label above stays the
        // fixed English text passed in.
        builder.AddContent(21, L[labelKey].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        _currentUri = Navigation.Uri;
        Navigation.LocationChanged += HandleLocationChanged;
    }

    /// <summary>
    /// LocationChanged may be raised outside the renderer's synchronization context, so the
    /// re-render goes through InvokeAsync.
    /// </summary>
    private void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        _currentUri = e.Location;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Strips the query and fragment and adds a leading slash before a plain prefix test; e.g.
    /// base-relative "my-library?tab=2#top" becomes "/my-library", which starts with "/my-library",
    /// so it returns "active".
    /// </summary>
    private string ActiveClass(string path)
    {
        var rel = Navigation.ToBaseRelativePath(_currentUri);
        var segs = rel.Split('?')[0].Split('#')[0];
        return ("/" + segs).StartsWith(path) ? "active" : "";
    }

    /// <summary>
    /// Reuses the active test on the same stored URI, so within one render the fill matches the
    /// class.
    /// </summary>
    private string FillFor(string path) => ActiveClass(path) == "active" ? "currentColor" : "none";

    public void Dispose()
    {
        // Detaches the handler so the navigation service stops calling into this component after
        // it is removed.
        Navigation.LocationChanged -= HandleLocationChanged;
    }
}
