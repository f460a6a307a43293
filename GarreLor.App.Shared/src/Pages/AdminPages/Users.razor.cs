/*
 * Renders an admin list of user accounts behind an authorization gate, with a search form, a table
 * and a previous/next pager. BuildRenderTree passes RenderPage to the gate as child content.
 * RenderPage builds the header and search form, then either a status message or the table and
 * pager, reading the shared _page, _loading and _appliedQuery fields. Every fetch (first load,
 * search submit, clear and paging) goes through Load, which stores the server's page DTO in _page.
 * Typing only updates _query; the list changes only when a search is submitted, and each search or
 * clear restarts at page 0.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Admin;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>
/// Operator-only user-management list for <c>/admin/users</c>. Search &amp; paginate
/// over accounts; each row links to <c>/admin/users/{UserId}</c>. The
/// <c>&lt;AuthGate&gt;</c> wrapper requires the <c>User.Manage</c> policy and shows a
/// denied card otherwise. Strings come from <c>AdminUsersResource</c>.
/// </summary>
[Route("/admin/users")]
public class Users : ComponentBase
{
    /// <summary>
    /// Added as a bare, valueless attribute on every element this component emits, including inside
    /// the SVG markup string, so all of its output carries the same marker.
    /// </summary>
    private const string Scope = "b-82kv06blo7";

    [Inject] private IStringLocalizer<AdminUsersResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Last page returned by the API; the render methods read its rows, Page and HasNextPage, and
    /// it is replaced only when a fetch returns without throwing.
    /// </summary>
    private AdminUserListPageDto _page = new();
    private string _query = "";          // bound to the search box
    /// <summary>
    /// Trimmed copy of _query taken at submit; an empty value is sent as null, meaning no filter,
    /// and also hides the clear button.
    /// </summary>
    private string _appliedQuery = "";   // what the last search actually ran with
    private bool _loading;
    /// <summary>
    /// Rows requested per fetch; whether Next is enabled comes from the server's HasNextPage, not
    /// from this number.
    /// </summary>
    private const int PageSize = 25;

    /// <summary>
    /// Localizer keys for the header cells, in the same order as the cells RenderRow writes, so
    /// adding or moving a column means changing both places.
    /// </summary>
    private static readonly string[] ColumnKeys =
    {
        "Users_Col_Email",
        "Users_Col_Name",
        "Users_Col_Roles",
        "Users_Col_Status",
        "Users_Col_LastLogin",
        "Users_Col_Logins",
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers here and in the helpers are fixed per source position and reused on
        // each loop pass, which lets the renderer match elements across renders; two different
        // positions must not share a number.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent",
            (RenderFragment)(title => title.AddContent(2, L["Users_PageTitle"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "User.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        // The whole page body goes in as the gate's child content, so every element below is built
        // inside the gate.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder b)
    {
        b.OpenElement(8, "div");
        b.AddAttribute(9, "class", "admin-users os-page");
        b.AddAttribute(10, Scope);

        RenderHeader(b);
        b.AddMarkupContent(25, "\r\n\r\n        ");
        RenderSearch(b);

        // While a fetch runs with rows already on screen, the table stays visible with its buttons
        // disabled; the loading text appears only when there is nothing to show yet.
        if (_loading && _page.Users.Count == 0)
        {
            b.OpenElement(54, "p");
            b.AddAttribute(55, Scope);
            b.AddContent(56, L["Users_Loading"].Value);
            b.CloseElement();
        }
        else if (_page.Users.Count == 0)
        {
            // Reached only when no fetch is running and the page has no rows, for example a search
            // that matched nothing.
            b.OpenElement(57, "p");
            b.AddAttribute(58, "class", "admin-users__empty");
            b.AddAttribute(59, Scope);
            b.AddContent(60, L["Users_NoMatches"].Value);
            b.CloseElement();
        }
        else
        {
            RenderTable(b);
            RenderPager(b);
        }

        b.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder b)
    {
        b.OpenElement(11, "header");
        b.AddAttribute(12, "class", "admin-users__header");
        b.AddAttribute(13, Scope);

        b.OpenElement(14, "button");
        b.AddAttribute(15, "class", "os-page__back-btn");
        b.AddAttribute(16, "type", "button");
        // The back button only navigates to the admin root; it does not reset this page's search
        // or paging state.
        b.AddAttribute(17, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        b.AddAttribute(18, "aria-label", L["Users_BackToAdmin"].Value);
        b.AddAttribute(19, Scope);
        b.AddMarkupContent(20,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" " +
            "stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" " +
            "aria-hidden=\"true\" " + Scope + "><path d=\"M19 12H5M12 5l-7 7 7 7\" " + Scope + "></path></svg>");
        b.CloseElement();
        b.AddMarkupContent(21, "\r\n            ");

        b.OpenElement(22, "h1");
        b.AddAttribute(23, Scope);
        b.AddContent(24, L["Users_Title"].Value);
        b.CloseElement();

        b.CloseElement();
    }

    private void RenderSearch(RenderTreeBuilder b)
    {
        b.OpenElement(26, "form");
        b.AddAttribute(27, "class", "admin-users__search");
        // Submitting, by Enter in the input or by the submit button, runs RunSearch; the next line
        // stops the browser's own form post and page reload.
        b.AddAttribute(28, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, RunSearch));
        b.AddEventPreventDefaultAttribute(29, "onsubmit", true);
        b.AddAttribute(30, Scope);

        b.OpenElement(31, "input");
        b.AddAttribute(32, "type", "search");
        b.AddAttribute(33, "class", "admin-users__search-input");
        b.AddAttribute(34, "data-testid", "admin-users-search");
        b.AddAttribute(35, "placeholder", L["Users_SearchPlaceholder"].Value);
        b.AddAttribute(36, "aria-label", L["Users_SearchAriaLabel"].Value);
        b.AddAttribute(37, "value", BindConverter.FormatValue(_query));
        // Each keystroke writes the box's value into _query without fetching;
        // SetUpdatesAttributeName tells the renderer this handler updates value, so a rerender
        // does not overwrite what the user is typing.
        b.AddAttribute(38, "oninput",
            EventCallback.Factory.CreateBinder(this, value => _query = value, _query));
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(39, Scope);
        b.CloseElement();
        b.AddMarkupContent(40, "\r\n            ");

        b.OpenElement(41, "button");
        b.AddAttribute(42, "type", "submit");
        b.AddAttribute(43, "class", "admin-users__search-btn");
        b.AddAttribute(44, "data-testid", "admin-users-search-submit");
        // A false value leaves the disabled attribute out; it is true while a fetch runs, so a
        // second search cannot start mid-request.
        b.AddAttribute(45, "disabled", _loading);
        b.AddAttribute(46, Scope);
        b.AddContent(47, _loading ? L["Users_SearchButton_Busy"].Value : L["Users_SearchButton"].Value);
        b.CloseElement();

        // Keyed on the applied query, not the typed one: text typed but not submitted shows no
        // clear button, and submitting only spaces trims to empty and hides it.
        if (!string.IsNullOrEmpty(_appliedQuery))
        {
            b.OpenElement(48, "button");
            b.AddAttribute(49, "type", "button");
            b.AddAttribute(50, "class", "admin-users__clear");
            b.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            b.AddAttribute(52, Scope);
            b.AddContent(53, L["Users_ClearSearch"].Value);
            b.CloseElement();
        }

        b.CloseElement();
    }

    private void RenderTable(RenderTreeBuilder b)
    {
        b.OpenElement(61, "div");
        b.AddAttribute(62, "class", "admin-users__table-wrap");
        b.AddAttribute(63, Scope);

        b.OpenElement(64, "table");
        b.AddAttribute(65, "class", "admin-users__table");
        b.AddAttribute(66, Scope);

        b.OpenElement(67, "thead");
        b.AddAttribute(68, Scope);
        b.OpenElement(69, "tr");
        b.AddAttribute(70, Scope);
        foreach (var key in ColumnKeys)
        {
            b.OpenElement(71, "th");
            b.AddAttribute(72, Scope);
            b.AddContent(73, L[key].Value);
            b.CloseElement();
            b.AddMarkupContent(74, "\r\n                        ");
        }
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(94, "\r\n                ");

        b.OpenElement(95, "tbody");
        b.AddAttribute(96, Scope);
        foreach (var u in _page.Users)
        {
            RenderRow(b, u);
        }
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    private void RenderRow(RenderTreeBuilder b, AdminUserListRowDto u)
    {
        b.OpenElement(97, "tr");
        b.AddAttribute(98, "class", "admin-users__row");
        b.AddAttribute(99, "data-testid", "admin-user-row");
        // The lambda captures this row's DTO, so each row opens its own user.
        b.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(u)));
        b.AddAttribute(101, Scope);

        // Email + verification chip
        b.OpenElement(102, "td");
        b.AddAttribute(103, Scope);
        b.OpenElement(104, "strong");
        b.AddAttribute(105, "data-testid", "admin-user-row-link");
        b.AddAttribute(106, Scope);
        b.AddContent(107, u.Email);
        b.CloseElement();
        // The warning chip appears only for unverified addresses; verified rows show the email
        // alone.
        if (!u.EmailVerified)
        {
            b.OpenElement(108, "span");
            b.AddAttribute(109, "class", "admin-users__chip admin-users__chip--warn");
            b.AddAttribute(110, "title", L["Users_Chip_UnverifiedTitle"].Value);
            b.AddAttribute(111, Scope);
            b.AddContent(112, L["Users_Chip_Unverified"].Value);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(113, "\r\n                            ");

        // Name
        b.OpenElement(114, "td");
        b.AddAttribute(115, Scope);
        // A null name shows a dash instead of an empty cell.
        b.AddContent(116, u.Name ?? "—");
        b.CloseElement();
        b.AddMarkupContent(117, "\r\n                            ");

        // Roles
        b.OpenElement(118, "td");
        b.AddAttribute(119, Scope);
        // One chip per role name, in the order the DTO lists them; a user with no roles gets an
        // empty cell.
        foreach (var role in u.RoleNames)
        {
            b.OpenElement(120, "span");
            b.AddAttribute(121, "class", "admin-users__chip admin-users__chip--role");
            b.AddAttribute(122, Scope);
            b.AddContent(123, role);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(124, "\r\n                            ");

        // Status
        b.OpenElement(125, "td");
        b.AddAttribute(126, Scope);
        if (u.Blocked)
        {
            b.OpenElement(127, "span");
            b.AddAttribute(128, "class", "admin-users__chip admin-users__chip--danger");
            b.AddAttribute(129, Scope);
            b.AddContent(130, L["Users_Chip_Blocked"].Value);
            b.CloseElement();
        }
        else
        {
            b.OpenElement(131, "span");
            b.AddAttribute(132, "class", "admin-users__chip admin-users__chip--ok");
            b.AddAttribute(133, Scope);
            b.AddContent(134, L["Users_Chip_Active"].Value);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(135, "\r\n                            ");

        // Last login
        b.OpenElement(136, "td");
        b.AddAttribute(137, Scope);
        // Formatted with the current culture; a null value, such as a user who never logged in,
        // shows a dash.
        b.AddContent(138, u.LastLoginAt?.ToString("MMM d, yyyy") ?? "—");
        b.CloseElement();
        b.AddMarkupContent(139, "\r\n                            ");

        // Login count
        b.OpenElement(140, "td");
        b.AddAttribute(141, Scope);
        b.AddContent(142, u.LoginsCount);
        b.CloseElement();

        b.CloseElement();
    }

    private void RenderPager(RenderTreeBuilder b)
    {
        b.OpenElement(143, "div");
        b.AddAttribute(144, "class", "admin-users__pager");
        b.AddAttribute(145, Scope);

        b.OpenElement(146, "button");
        b.AddAttribute(147, "type", "button");
        // Previous is disabled on the zero-based first page and during a fetch; GoTo also clamps
        // anything below 0.
        b.AddAttribute(148, "disabled", _page.Page == 0 || _loading);
        b.AddAttribute(149, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTo(_page.Page - 1)));
        b.AddAttribute(150, Scope);
        b.AddContent(151, L["Users_Pager_Previous"].Value);
        b.CloseElement();
        b.AddMarkupContent(152, "\r\n                ");

        b.OpenElement(153, "span");
        b.AddAttribute(154, Scope);
        // Page is zero-based, so the label is filled with Page + 1: page 0 appears as 1.
        b.AddContent(155, string.Format(L["Users_Pager_PageLabel"].Value, _page.Page + 1));
        b.CloseElement();
        b.AddMarkupContent(156, "\r\n                ");

        b.OpenElement(157, "button");
        b.AddAttribute(158, "type", "button");
        // Next relies on the server's HasNextPage rather than counting rows, so a full page of 25
        // with nothing after it still disables Next.
        b.AddAttribute(159, "disabled", !_page.HasNextPage || _loading);
        b.AddAttribute(160, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTo(_page.Page + 1)));
        b.AddAttribute(161, Scope);
        b.AddContent(162, L["Users_Pager_Next"].Value);
        b.CloseElement();

        b.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The first fetch is unfiltered, since _appliedQuery starts empty, and asks for page 0.
        await Load(0);
    }

    private async Task RunSearch()
    {
        // Trimming means "  ana " runs as "ana", while the box itself keeps the untrimmed text.
        _appliedQuery = _query.Trim();
        await Load(0);
    }

    private async Task ClearSearch()
    {
        // Both the box and the applied filter are reset before reloading, so the next render shows
        // an empty box and no clear button.
        _query = "";
        _appliedQuery = "";
        await Load(0);
    }

    /// <summary>
    /// Clamps negative pages, so GoTo(-1) loads page 0; no upper bound is applied here, and the
    /// server's HasNextPage gates Next instead.
    /// </summary>
    private async Task GoTo(int page) => await Load(Math.Max(0, page));

    /// <summary>
    /// Every fetch funnels through here, so search, clear and paging all share one loading flag and
    /// one request shape. The flag is cleared once the call finishes; if the API call throws, the
    /// previous page stays shown and the search and pager buttons are enabled again.
    /// </summary>
    private async Task Load(int page)
    {
        _ = AuthState.IsLoggedIn;
        // Set before the await, so the render that happens while the request is pending shows the
        // loading text and disabled buttons.
        _loading = true;
        // An empty applied query becomes null, so the client is asked for the unfiltered list.
        var query = string.IsNullOrEmpty(_appliedQuery) ? null : _appliedQuery;
        try
        {
            _page = await ApiClient.ListAdminUsersAsync(query, page, PageSize);
        }
        catch (Exception)
        {
            // Keep the rows from the last successful load.
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// The id is percent-escaped so it stays one path segment: an id containing "/" becomes "%2F"
    /// instead of adding a segment.
    /// </summary>
    private void Open(AdminUserListRowDto u)
        => Navigation.NavigateTo($"/admin/users/{Uri.EscapeDataString(u.UserId)}");
}
