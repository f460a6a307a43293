/*
 * Renders the sidebar navigation as a hand-built render tree: a brand row with a collapse button,
 * then grouped links whose icons are inline SVG markup and whose labels come from injected
 * localizers. OnInitialized records the current URI and subscribes to navigation and auth-change
 * events. Each event updates state and asks for a re-render through InvokeAsync, and Dispose
 * removes both handlers. On every render, ActiveClass and ActiveClassExcept compare the current
 * base-relative path with each link's prefix to mark it active. Staff links appear only for the
 * role flags RefreshDeveloperFlag computes, and one legal link only while a feature flag is on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Authorization;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Layout;

public class SideNav : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute to every element this component emits, and also spelled out inside
    /// the literal markup strings below, so a change here must be matched in those strings.
    /// </summary>
    private const string ScopeId = "b-7scyqtead7";
    /// <summary>
    /// Whitespace markup placed between sibling elements so the output keeps its spacing; it
    /// carries no content.
    /// </summary>
    private const string Gap = "\r\n\r\n        ";
    /// <summary>
    /// Shared opening tag for every icon. Each link appends its own shapes and then IconClose or
    /// NestedIconClose, which differ only in trailing whitespace.
    /// </summary>
    private const string IconOpen = "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-7scyqtead7>";
    private const string IconClose = "</svg>\r\n            ";
    private const string NestedIconClose = "</svg>\r\n                ";

    /// <summary>
    /// Role flags written only by RefreshDeveloperFlag and read during rendering. They start false,
    /// so nothing staff-only renders before OnInitialized runs.
    /// </summary>
    private bool _isDeveloper;
    private bool _isModerator;
    private bool _isAdmin;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 69 are fixed per call site so diffing can match frames between
        // renders. Each helper call takes one number and numbers its own frames inside a region.
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "side-nav side-nav--v2");
        builder.AddAttribute(2, "aria-label", "Sidebar navigation");
        builder.AddAttribute(3, ScopeId);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "side-nav-brand");
        builder.AddAttribute(6, ScopeId);
        builder.AddMarkupContent(7, "<div class=\"side-nav-logo\" b-7scyqtead7><img src=\"_content/GarreLor.App.Shared/images/logo.svg\" alt=\"GarreLor\" width=\"36\" height=\"36\" b-7scyqtead7></div>\r\n        ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "side-nav-app-name");
        builder.AddAttribute(10, ScopeId);
        builder.OpenComponent<BrandWordmark>(11);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(12, Gap);
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "side-nav-collapse-toggle");
        // The data-os-sidenav attributes carry both localized labels on the button. This component
        // never changes aria-expanded itself; it is emitted as true on every render.
        builder.AddAttribute(16, "data-os-sidenav-toggle");
        builder.AddAttribute(17, "data-testid", "side-nav-collapse-toggle");
        builder.AddAttribute(18, "data-os-sidenav-label-collapse", (string)L["SideNav_Collapse"]);
        builder.AddAttribute(19, "data-os-sidenav-label-expand", (string)L["SideNav_Expand"]);
        builder.AddAttribute(20, "aria-controls", "side-nav-links");
        builder.AddAttribute(21, "aria-expanded", "true");
        builder.AddAttribute(22, "aria-label", (string)L["SideNav_Collapse"]);
        builder.AddAttribute(23, ScopeId);
        builder.AddMarkupContent(24, IconOpen + "<polyline points=\"15 18 9 12 15 6\" b-7scyqtead7></polyline></svg>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n\r\n    ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "side-nav-links");
        builder.AddAttribute(28, "id", "side-nav-links");
        builder.AddAttribute(29, ScopeId);

        // Each RenderGroupHeading and RenderLink call takes one outer sequence number. The link's
        // active class is computed here, from _currentUri as of this render.
        RenderGroupHeading(builder, 30, "side-nav-browse-heading", L["SideNav_GroupBrowse"]);
        builder.AddMarkupContent(31, Gap);
        RenderLink(builder, 32, ActiveClass("/home"), "/home", null, L["SideNav_Home"],
            IconOpen + "<path d=\"M3 9l9-7 9 7v11a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2z\" b-7scyqtead7></path>\r\n                <polyline points=\"9 22 9 12 15 12 15 22\" b-7scyqtead7></polyline>" + IconClose);
        builder.AddMarkupContent(33, Gap);
        RenderLink(builder, 34, ActiveClass("/category"), "/category", null, L["SideNav_Discover"],
            IconOpen + "<circle cx=\"11\" cy=\"11\" r=\"8\" b-7scyqtead7></circle>\r\n                <line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\" b-7scyqtead7></line>\r\n                <line x1=\"8\" y1=\"11\" x2=\"14\" y2=\"11\" b-7scyqtead7></line>\r\n                <line x1=\"11\" y1=\"8\" x2=\"11\" y2=\"14\" b-7scyqtead7></line>" + IconClose);
        builder.AddMarkupContent(35, Gap);
        RenderLink(builder, 36, ActiveClass("/stories"), "/stories", "side-nav-stories", L["SideNav_Stories"],
            IconOpen + "<path d=\"M4 19.5A2.5 2.5 0 0 1 6.5 17H20\" b-7scyqtead7></path>\r\n                <path d=\"M6.5 2H20v20H6.5A2.5 2.5 0 0 1 4 19.5v-15A2.5 2.5 0 0 1 6.5 2z\" b-7scyqtead7></path>" + IconClose);
        builder.AddMarkupContent(37, Gap);
        RenderLink(builder, 38, ActiveClass("/search"), "/search", null, L["SideNav_Search"],
            IconOpen + "<circle cx=\"11\" cy=\"11\" r=\"8\" b-7scyqtead7></circle>\r\n                <path d=\"m21 21-4.3-4.3\" b-7scyqtead7></path>" + IconClose);
        builder.AddMarkupContent(39, Gap);
        RenderLink(builder, 40, ActiveClass("/authors"), "/authors", null, L["SideNav_Authors"],
            IconOpen + "<path d=\"M17 21v-2a4 4 0 0 0-4-4H5a4 4 0 0 0-4 4v2\" b-7scyqtead7></path>\r\n                <circle cx=\"9\" cy=\"7\" r=\"4\" b-7scyqtead7></circle>\r\n                <path d=\"M23 21v-2a4 4 0 0 0-3-3.87\" b-7scyqtead7></path>\r\n                <path d=\"M16 3.13a4 4 0 0 1 0 7.75\" b-7scyqtead7></path>" + IconClose);
        builder.AddMarkupContent(41, Gap);

        RenderGroupHeading(builder, 42, "side-nav-reading-heading", L["SideNav_GroupReading"]);
        builder.AddMarkupContent(43, Gap);
        RenderLink(builder, 44, ActiveClass("/my-library"), "/my-library", "side-nav-my-library", L["SideNav_MyLibrary"],
            IconOpen + "<path d=\"M19 21l-7-5-7 5V5a2 2 0 0 1 2-2h10a2 2 0 0 1 2 2z\" b-7scyqtead7></path>" + IconClose);
        builder.AddMarkupContent(45, Gap);

        RenderGroupHeading(builder, 46, "side-nav-writer-heading", L["SideNav_GroupWriter"]);
        builder.AddMarkupContent(47, Gap);
        // Published stories use ActiveClassExcept because a plain prefix test would also light
        // this link on drafts. For example, /my-stories/drafts/7 starts with /my-stories but also
        // with the excluded prefix, so only the Drafts link is active.
        RenderLink(builder, 48, ActiveClassExcept("/my-stories", "/my-stories/drafts"), "/my-stories", "side-nav-my-stories-published", L["SideNav_MyStoriesPublished"],
            IconOpen + "<path d=\"M2 3h6a4 4 0 0 1 4 4v14a3 3 0 0 0-3-3H2z\" b-7scyqtead7></path>\r\n                <path d=\"M22 3h-6a4 4 0 0 0-4 4v14a3 3 0 0 1 3-3h7z\" b-7scyqtead7></path>" + IconClose);
        builder.AddMarkupContent(49, Gap);
        RenderLink(builder, 50, ActiveClass("/my-stories/drafts"), "/my-stories/drafts", "side-nav-my-stories-drafts", L["SideNav_MyStoriesDrafts"],
            IconOpen + "<path d=\"M11 4H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\" b-7scyqtead7></path>\r\n                <path d=\"M18.5 2.5a2.121 2.121 0 0 1 3 3L12 15l-4 1 1-4 9.5-9.5z\" b-7scyqtead7></path>" + IconClose);
        builder.AddMarkupContent(51, "\r\n\r\n\r\n\r\n        ");

        RenderGroupHeading(builder, 52, "side-nav-account-heading", L["SideNav_GroupAccount"]);
        builder.AddMarkupContent(53, Gap);
        RenderLink(builder, 54, ActiveClass("/profile"), "/profile", null, L["SideNav_Profile"],
            IconOpen + "<path d=\"M20 21v-2a4 4 0 0 0-4-4H8a4 4 0 0 0-4 4v2\" b-7scyqtead7></path>\r\n                <circle cx=\"12\" cy=\"7\" r=\"4\" b-7scyqtead7></circle>" + IconClose);
        builder.AddMarkupContent(55, Gap);

        RenderGroupHeading(builder, 56, "side-nav-help-legal-heading", L["SideNav_GroupHelpLegal"]);
        builder.AddMarkupContent(57, Gap);
        RenderLink(builder, 58, ActiveClass("/help"), "/help", null, L["SideNav_Help"],
            IconOpen + "<circle cx=\"12\" cy=\"12\" r=\"10\" b-7scyqtead7></circle><path d=\"M9.09 9a3 3 0 0 1 5.83 1c0 2-3 3-3 3\" b-7scyqtead7></path><line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" b-7scyqtead7></line>" + IconClose);
        builder.AddMarkupContent(59, Gap);
        RenderLink(builder, 60, ActiveClass("/about"), "/about", null, L["SideNav_About"],
            IconOpen + "<circle cx=\"12\" cy=\"12\" r=\"10\" b-7scyqtead7></circle><path d=\"M12 16v-4M12 8h.01\" b-7scyqtead7></path>" + IconClose);
        builder.AddMarkupContent(61, Gap);
        RenderLink(builder, 62, ActiveClass("/legal/youth-protection"), "/legal/youth-protection", "side-nav-youth-protection", L["SideNav_YouthProtection"],
            IconOpen + "<path d=\"M12 3l7 3v5c0 4.4-2.9 8.3-7 9.5C7.9 19.3 5 15.4 5 11V6l7-3z\" b-7scyqtead7></path>\r\n                <circle cx=\"12\" cy=\"10\" r=\"1.8\" b-7scyqtead7></circle>\r\n                <path d=\"M8.8 16.4a3.4 3.4 0 0 1 6.4 0\" b-7scyqtead7></path>" + IconClose);
        builder.AddMarkupContent(63, Gap);
        // The Legal link stays inactive on /legal/ai and /legal/youth-protection, which have their
        // own links. A path like /legal/terms passes the first test and matches no exclusion, so
        // it returns active.
        RenderLink(builder, 64, ActiveClassExcept("/legal", "/legal/ai", "/legal/youth-protection"), "/legal", null, L["SideNav_Legal"],
            IconOpen + "<path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\" b-7scyqtead7></path><polyline points=\"14 2 14 8 20 8\" b-7scyqtead7></polyline><line x1=\"16\" y1=\"13\" x2=\"8\" y2=\"13\" b-7scyqtead7></line><line x1=\"16\" y1=\"17\" x2=\"8\" y2=\"17\" b-7scyqtead7></line>" + IconClose);

        // The flag is read on each render, so a flag change shows only on the next re-render. The
        // /legal/ai exclusion on the Legal link applies even while this link is hidden.
        if (Flags.SideNavAiLinkEnabled)
        {
            RenderLink(builder, 65, ActiveClass("/legal/ai"), "/legal/ai", "side-nav-ai", L["SideNav_Ai"],
                IconOpen + "<path d=\"M12 3l1.8 4.4L18.2 9.2l-4.4 1.8L12 15.4l-1.8-4.4L5.8 9.2l4.4-1.8L12 3z\" b-7scyqtead7></path>\r\n                    <path d=\"M18 14.6l.8 1.8 1.8.8-1.8.8-.8 1.8-.8-1.8-1.8-.8 1.8-.8.8-1.8z\" b-7scyqtead7></path>" + NestedIconClose);
        }

        // The staff heading is shown when at least one of the three role flags is set, so it never
        // appears without at least one link below it.
        if (_isDeveloper || _isAdmin || _isModerator)
        {
            RenderGroupHeading(builder, 66, "side-nav-staff-heading", L["SideNav_GroupStaff"]);
        }

        if (_isDeveloper)
        {
            RenderLink(builder, 67, ActiveClass("/developer"), "/developer", "side-nav-developer", L["SideNav_Developer"],
                IconOpen + "<polyline points=\"16 18 22 12 16 6\" b-7scyqtead7></polyline><polyline points=\"8 6 2 12 8 18\" b-7scyqtead7></polyline>" + NestedIconClose);
        }

        if (_isAdmin)
        {
            // Admin and moderation labels come from DevL rather than L, so their keys must exist
            // in the developer resource.
            RenderLink(builder, 68, ActiveClass("/admin"), "/admin", "side-nav-admin", DevL["SideNav_Dashboard"],
                IconOpen + "<path d=\"M12 2L4 6v6c0 5 3.5 9 8 10 4.5-1 8-5 8-10V6l-8-4z\" b-7scyqtead7></path>\r\n                    <path d=\"M9 12l2 2 4-4\" b-7scyqtead7></path>" + NestedIconClose);
        }

        if (_isModerator)
        {
            RenderLink(builder, 69, ActiveClass("/moderation"), "/moderation", "side-nav-moderation", DevL["SideNav_Moderation"],
                IconOpen + "<path d=\"M4 21V4l8-2 8 2v17\" b-7scyqtead7></path><path d=\"M4 9l8 2 8-2\" b-7scyqtead7></path>" + NestedIconClose);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the heading in a region so its inner sequence numbers restart at 0 without clashing
    /// with the caller's numbering. The div takes the heading role at level 3 for assistive
    /// technology.
    /// </summary>
    private static void RenderGroupHeading(RenderTreeBuilder builder, int sequence, string testId, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "side-nav-group-heading");
        builder.AddAttribute(2, "role", "heading");
        builder.AddAttribute(3, "aria-level", "3");
        builder.AddAttribute(4, "data-testid", testId);
        builder.AddAttribute(5, ScopeId);
        builder.AddContent(6, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits one anchor inside its own region, so the same inner numbers are reused for every link.
    /// The class is always "side-nav-link " plus activeClass, leaving a trailing space when
    /// inactive. The data-testid attribute is omitted when testId is null. The label is used three
    /// times: as title, as aria-label and as visible span text. iconMarkup is inserted as raw
    /// markup, not encoded.
    /// </summary>
    private static void RenderLink(RenderTreeBuilder builder, int sequence, string activeClass, string href, string? testId, string label, string iconMarkup)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "side-nav-link " + activeClass);
        builder.AddAttribute(2, "href", href);
        if (testId != null)
        {
            builder.AddAttribute(3, "data-testid", testId);
        }
        builder.AddAttribute(4, "title", label);
        builder.AddAttribute(5, "aria-label", label);
        builder.AddAttribute(6, ScopeId);
        builder.AddMarkupContent(7, iconMarkup);
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, ScopeId);
        builder.AddContent(10, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    /// <summary>
    /// The URI must be captured before the first render because BuildRenderTree reads _currentUri.
    /// The role flags are also computed here, before subscribing to auth changes. Both
    /// subscriptions are undone in Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        _currentUri = Navigation.Uri;
        Navigation.LocationChanged += HandleLocationChanged;
        RefreshDeveloperFlag();
        AuthState.OnAuthChanged += HandleAuthChanged;
    }

    /// <summary>
    /// Stores the new location and schedules a re-render. InvokeAsync runs StateHasChanged on the
    /// component's dispatcher, since the event is not guaranteed to arrive there.
    /// </summary>
    private void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        _currentUri = e.Location;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Recomputes all three role flags, not only the developer one. Each flag also requires
    /// IsLoggedIn, so a logged-out state clears every flag whatever roles remain. roles is null
    /// when CurrentUser is null and is passed to IsAuthorized as is.
    /// </summary>
    private void RefreshDeveloperFlag()
    {
        var roles = AuthState.CurrentUser?.Roles;
        var loggedIn = AuthState.IsLoggedIn;
        _isDeveloper = loggedIn && PolicyRoleMap.IsAuthorized("Platform.Developer", roles);
        _isModerator = loggedIn && PolicyRoleMap.IsAuthorized("Community.Manage", roles);
        _isAdmin = loggedIn && PolicyRoleMap.IsAuthorized("Analytics.View", roles);
    }

    /// <summary>
    /// Flags are refreshed before re-rendering; otherwise the render would still use the previous
    /// user's flags.
    /// </summary>
    private void HandleAuthChanged()
    {
        RefreshDeveloperFlag();
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Reduces the absolute URI to a root-relative path with query and fragment removed. For
    /// example, base-relative "search?q=x#top" splits to "search" and returns "/search".
    /// ToBaseRelativePath expects a URI under the app's base.
    /// </summary>
    private string CurrentPath()
    {
        var relative = Navigation.ToBaseRelativePath(_currentUri);
        return "/" + relative.Split('?')[0].Split('#')[0];
    }

    /// <summary>
    /// Prefix match: any path that starts with the given one, such as /admin/users for /admin,
    /// marks the link active.
    /// </summary>
    private string ActiveClass(string path) => CurrentPath().StartsWith(path) ? "active" : "";

    /// <summary>
    /// Active only when the current path starts with path and with none of excludedPrefixes.
    /// Exclusions are checked in order, and the first match returns an empty class.
    /// </summary>
    private string ActiveClassExcept(string path, params string[] excludedPrefixes)
    {
        var current = CurrentPath();
        if (!current.StartsWith(path)) return "";
        foreach (var excluded in excludedPrefixes)
        {
            if (current.StartsWith(excluded)) return "";
        }
        return "active";
    }

    [Inject] private IStringLocalizer<LayoutResource> L { get; set; } = default!;
    [Inject] private IStringLocalizer<DeveloperResource> DevL { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    /// <summary>
    /// Holds the last known absolute URI; it is empty only until OnInitialized replaces it.
    /// </summary>
    private string _currentUri = "";

    /// <summary>
    /// Detaches both handlers so the navigation manager and auth state stop referencing this
    /// component and no longer trigger StateHasChanged after it is gone.
    /// </summary>
    public void Dispose()
    {
        Navigation.LocationChanged -= HandleLocationChanged;
        AuthState.OnAuthChanged -= HandleAuthChanged;
    }
}
