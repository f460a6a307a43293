/*
 * Renders a management page for one short link, chosen by the integer route Id, with an edit form,
 * an active toggle, click statistics with a chart and, for administrators, a delete confirmation.
 * The render tree is built by hand: BuildRenderTree wraps RenderPage in AuthGate, and RenderPage
 * picks the loading, not-found or edit-and-stats view from _loading and _link. Data arrives only
 * after the first render, when OnAfterRenderAsync checks roles and calls LoadAsync, which fills
 * _link and the _f form fields and then has LoadStatsAsync fetch stats and rebuild _chartConfig.
 * The save and toggle handlers call the API, set busy flags and _message, and on success replace
 * _link and the form fields with the server's copy. Expiry dates pass between the date input and
 * the API through ParseExpiresAt and FormatExpiresAt, which shift by one day in opposite
 * directions.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Analytics;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Authorization;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management.ShortLinks;

[Route("/management/short-links/{Id:int}")]
public class Detail : ComponentBase
{
    /// <summary>
    /// Icon markup is added with AddMarkupContent, so it is emitted as raw markup rather than
    /// escaped text; the copy button shows CheckIconSvg instead of CopyIconSvg while _copied is
    /// set.
    /// </summary>
    private const string BackIconSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>";

    private const string CheckIconSvg =
        "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg>";

    private const string CopyIconSvg =
        "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><rect x=\"9\" y=\"9\" width=\"13\" height=\"13\" rx=\"2\" ry=\"2\"></rect><path d=\"M5 15H4a2 2 0 01-2-2V4a2 2 0 012-2h9a2 2 0 012 2v1\"></path></svg>";

    /// <summary>
    /// Bound from the {Id:int} route segment and used in every API call and log entry; data is
    /// loaded only on the first render, so a later change of Id on the same instance does not
    /// reload anything.
    /// </summary>
    [Parameter]
    public int Id { get; set; }

    [Inject]
    private IGarreLorApiClient Api { get; set; } = null!;

    [Inject]
    private IAuthState AuthState { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ShortLinksResource> L { get; set; } = null!;

    [Inject]
    private ILogger<Detail> Logger { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render, which always happens before any fetch, shows the loading
    /// text; LoadAsync clears it on both success and failure.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Null after loading means the API returned no link or the load threw; the header, badge and
    /// checkbox read this server copy, while the _f fields hold the in-progress edits.
    /// </summary>
    private ShortLinkDetailDto? _link;
    private ShortLinkClickStatsDto? _stats;
    /// <summary>
    /// Placeholder with no labels and one empty series, so the chart has a valid config before
    /// stats arrive; BuildChartConfig replaces the whole object instead of changing this one.
    /// </summary>
    private AnalyticsChartConfig _chartConfig = new(
        AnalyticsChartType.Area,
        Array.Empty<string>(),
        new[] { new AnalyticsSeries("Clicks", Array.Empty<double>()) },
        300);

    // Editable form fields.
    private string _fDestination = "";
    private string _fLabel = "";
    /// <summary>
    /// Holds the date input's yyyy-MM-dd text, or empty for no expiry; it becomes a DateTime only
    /// in SaveAsync through ParseExpiresAt.
    /// </summary>
    private string _fExpiresAt = "";

    /// <summary>
    /// The two busy flags disable their own controls while a request is pending; _message is shared
    /// by save and toggle errors, and each handler clears it when it starts.
    /// </summary>
    private bool _saving;
    private bool _togglingActive;
    private string? _message;

    private bool _copied;

    // Administrator role is required to delete.
    private bool _isAdministrator;

    /// <summary>
    /// Kept apart from _message so delete errors appear inside the dialog rather than under the
    /// form.
    /// </summary>
    private bool _showDeleteConfirm;
    private bool _deleting;
    private string? _deleteMessage;

    /// <summary>
    /// Sequence numbers are hard-coded literals that the renderer uses to match frames between
    /// renders; each helper uses its own numeric block, so keep them constant and increasing within
    /// a method when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            // Before loading finishes, or when no link was found, the tab title falls back to the
            // localized Detail_Title; the literal suffix is appended in both cases.
            title.AddContent(2, _link is not null ? "go.example/" + _link.Code : L["Detail_Title"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        // The page content goes to AuthGate under the Links.Manage policy; OnAfterRenderAsync
        // repeats the same policy check before it calls the API.
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Links.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows one of three states: loading, not found, or the edit and stats sections. The delete
    /// dialog is added after the page div closes, as its sibling, and only while _showDeleteConfirm
    /// is set.
    /// </summary>
    private void RenderPage(RenderTreeBuilder b)
    {
        b.OpenElement(10, "div");
        b.AddAttribute(11, "class", "short-link-detail os-page");
        b.AddAttribute(12, "data-testid", "management-short-link-detail-page");

        RenderHeader(b);

        b.OpenComponent<AnalyticsHubNav>(13);
        b.CloseComponent();

        if (_loading)
        {
            b.OpenElement(14, "p");
            b.AddAttribute(15, "class", "short-link-detail__loading");
            b.AddContent(16, L["Loading"].Value);
            b.CloseElement();
        }
        else if (_link is null)
        {
            b.OpenElement(17, "div");
            b.AddAttribute(18, "class", "short-link-detail__notice");
            b.AddAttribute(19, "data-testid", "short-link-detail-not-found");
            b.OpenElement(20, "p");
            b.AddContent(21, L["Detail_NotFound"].Value);
            b.CloseElement();
            b.OpenElement(22, "a");
            b.AddAttribute(23, "class", "os-btn os-btn-outline");
            b.AddAttribute(24, "href", "/management/short-links");
            b.AddContent(25, L["Detail_BackToList"].Value);
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            // The non-null _link is passed in so the edit section reads IsActive without repeating
            // the null check.
            RenderEditSection(b, _link);
            RenderStatsSection(b);
        }

        b.CloseElement();

        // The dialog can only be opened from the delete button, which is rendered only for
        // administrators once a link has loaded.
        if (_showDeleteConfirm)
            RenderDeleteDialog(b);
    }

    /// <summary>
    /// The back button is always present; with a loaded link the header shows the code, a copy
    /// button and a status badge, and otherwise a generic localized title.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder b)
    {
        b.OpenElement(100, "header");
        b.AddAttribute(101, "class", "short-link-detail__header");

        b.OpenElement(102, "button");
        b.AddAttribute(103, "class", "os-page__back-btn");
        b.AddAttribute(104, "type", "button");
        // forceLoad false navigates inside the app without a full page reload.
        b.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => Navigation.NavigateTo("/management/short-links", forceLoad: false)));
        b.AddAttribute(106, "aria-label", L["Detail_BackToList"].Value);
        b.AddAttribute(107, "data-testid", "short-link-detail-back");
        b.AddMarkupContent(108, BackIconSvg);
        b.CloseElement();

        if (_link is not null)
        {
            b.OpenElement(109, "h1");
            b.AddAttribute(110, "class", "short-link-detail__title");
            b.OpenElement(111, "span");
            b.AddAttribute(112, "class", "short-link-detail__code");
            b.AddContent(113, "go.example/");
            b.AddContent(114, _link.Code);
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(115, "button");
            b.AddAttribute(116, "type", "button");
            b.AddAttribute(117, "class", "short-link-detail__copy-btn");
            b.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
            b.AddAttribute(119, "aria-label", L["Copy_Link"].Value);
            // The tooltip and icon both follow _copied, so for about two seconds after a copy
            // succeeds they show the copied state.
            b.AddAttribute(120, "title", _copied ? L["Copy_Copied"].Value : L["Copy_Link"].Value);
            b.AddAttribute(121, "data-testid", "short-link-detail-copy");
            b.AddMarkupContent(122, _copied ? CheckIconSvg : CopyIconSvg);
            b.CloseElement();

            b.OpenElement(123, "span");
            // The class suffix comes from StatusBadgeClass, for example
            // short-link-detail__badge--expired.
            b.AddAttribute(124, "class", "short-link-detail__badge short-link-detail__badge--" + StatusBadgeClass());
            b.AddAttribute(125, "data-testid", "short-link-detail-status-badge");
            b.AddContent(126, StatusBadgeText());
            b.CloseElement();
        }
        else
        {
            b.OpenElement(127, "h1");
            b.AddAttribute(128, "class", "short-link-detail__title");
            b.AddContent(129, L["Detail_Title"].Value);
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Destination and label are two-way bound on change, and expiry uses its own handler; none of
    /// them reach the server until Save. The checkbox instead shows the server's IsActive and sends
    /// every change straight to the API through ToggleActiveAsync.
    /// </summary>
    private void RenderEditSection(RenderTreeBuilder b, ShortLinkDetailDto link)
    {
        b.OpenElement(200, "section");
        b.AddAttribute(201, "class", "short-link-detail__edit os-card");

        b.OpenElement(202, "div");
        b.AddAttribute(203, "class", "short-link-detail__form-grid");

        b.OpenElement(204, "label");
        b.AddAttribute(205, "class", "short-link-detail__field short-link-detail__field--full");
        RenderFieldLabel(b, "Field_Destination");
        b.OpenElement(206, "input");
        b.AddAttribute(207, "class", "os-input");
        b.AddAttribute(208, "data-testid", "short-link-detail-destination");
        b.AddAttribute(209, "value", _fDestination);
        // CreateBinder writes the input's string into _fDestination on change, and
        // SetUpdatesAttributeName("value") tells the renderer that this handler updates the value
        // attribute, which keeps the DOM value and the tree consistent.
        b.AddAttribute(210, "onchange", EventCallback.Factory.CreateBinder(this, value => _fDestination = value, _fDestination));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(211, "label");
        b.AddAttribute(212, "class", "short-link-detail__field short-link-detail__field--full");
        RenderFieldLabel(b, "Field_Label");
        b.OpenElement(213, "input");
        b.AddAttribute(214, "class", "os-input");
        b.AddAttribute(215, "data-testid", "short-link-detail-label");
        b.AddAttribute(216, "value", _fLabel);
        b.AddAttribute(217, "onchange", EventCallback.Factory.CreateBinder(this, value => _fLabel = value, _fLabel));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(218, "label");
        b.AddAttribute(219, "class", "short-link-detail__field");
        RenderFieldLabel(b, "Field_ExpiresAt");
        b.OpenElement(220, "input");
        b.AddAttribute(221, "class", "os-input");
        b.AddAttribute(222, "type", "date");
        b.AddAttribute(223, "value", _fExpiresAt);
        // A plain ChangeEventArgs handler stores the raw string, which is empty when the user
        // clears the date.
        b.AddAttribute(224, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnExpiresAtChanged));
        b.AddAttribute(225, "data-testid", "short-link-detail-expires");
        b.CloseElement();
        b.CloseElement();
        RenderHint(b, "Field_ExpiresAt_Hint");

        b.OpenElement(226, "label");
        b.AddAttribute(227, "class", "short-link-detail__field short-link-detail__field--toggle");
        b.OpenElement(228, "input");
        b.AddAttribute(229, "type", "checkbox");
        b.AddAttribute(230, "checked", link.IsActive);
        b.AddAttribute(231, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleActiveAsync));
        // Disabled while a toggle request is pending, so a second click cannot send another
        // request built from the same stale _link.
        b.AddAttribute(232, "disabled", _togglingActive);
        b.AddAttribute(233, "data-testid", "short-link-detail-active-toggle");
        b.CloseElement();
        RenderFieldLabel(b, "Field_Active");
        b.CloseElement();
        RenderHint(b, "Field_Active_Hint");

        b.CloseElement();

        // Shows errors from both SaveAsync and ToggleActiveAsync, whichever ran last.
        if (_message != null)
        {
            b.OpenElement(234, "p");
            b.AddAttribute(235, "class", "short-link-detail__message err");
            b.AddAttribute(236, "data-testid", "short-link-detail-message");
            b.AddContent(237, _message);
            b.CloseElement();
        }

        b.OpenElement(238, "div");
        b.AddAttribute(239, "class", "short-link-detail__actions");

        b.OpenElement(240, "button");
        b.AddAttribute(241, "type", "button");
        b.AddAttribute(242, "class", "os-btn os-btn-primary");
        b.AddAttribute(243, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // Disabled while saving, and its label switches to the saving text so the pending request
        // is visible.
        b.AddAttribute(244, "disabled", _saving);
        b.AddAttribute(245, "data-testid", "short-link-detail-save");
        b.AddContent(246, _saving ? L["Btn_Saving"].Value : L["Btn_Save"].Value);
        b.CloseElement();

        // Only administrators get the delete button; the flag is set in OnAfterRenderAsync and
        // appears on the next render.
        if (_isAdministrator)
        {
            b.OpenElement(247, "button");
            b.AddAttribute(248, "type", "button");
            b.AddAttribute(249, "class", "os-btn os-btn-danger short-link-detail__delete-btn");
            b.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDeleteConfirm));
            b.AddAttribute(251, "data-testid", "short-link-detail-delete");
            b.AddContent(252, L["Delete_Button"].Value);
            b.CloseElement();
        }

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Each call emits the same span shape, so reusing the fixed sequence numbers across sibling
    /// calls is fine.
    /// </summary>
    private void RenderFieldLabel(RenderTreeBuilder b, string key)
    {
        b.OpenElement(260, "span");
        b.AddAttribute(261, "class", "short-link-detail__label");
        b.AddContent(262, L[key].Value);
        b.CloseElement();
    }

    private void RenderHint(RenderTreeBuilder b, string key)
    {
        b.OpenElement(270, "span");
        b.AddAttribute(271, "class", "short-link-detail__hint");
        b.AddContent(272, L[key].Value);
        b.CloseElement();
    }

    /// <summary>
    /// While _stats is null, because stats are still loading or failed, the tiles show a dash, the
    /// breakdowns show their empty messages and the chart gets the current _chartConfig.
    /// </summary>
    private void RenderStatsSection(RenderTreeBuilder b)
    {
        b.OpenElement(300, "section");
        b.AddAttribute(301, "class", "short-link-detail__stats-section");
        b.AddAttribute(302, "data-testid", "short-link-detail-stats");

        b.OpenElement(303, "h2");
        b.AddAttribute(304, "class", "short-link-detail__section-heading");
        b.AddContent(305, L["Stats_Heading"].Value);
        b.CloseElement();

        b.OpenElement(306, "div");
        b.AddAttribute(307, "class", "short-link-detail__tiles");
        // N0 adds group separators and no decimals in the current culture, so 12345 becomes 12,345
        // under en-US; with no stats the null-conditional yields null, which RenderTile turns into
        // a dash.
        RenderTile(b, "Stat_TotalClicks", _stats?.TotalClicks.ToString("N0"));
        RenderTile(b, "Stat_UniqueClicks", _stats?.UniqueClicks.ToString("N0"));
        b.CloseElement();

        b.OpenComponent<AnalyticsChart>(308);
        b.AddComponentParameter(309, "ElementId", "short-link-clicks-over-time");
        b.AddComponentParameter(310, "Title", L["Chart_ClicksOverTime"].Value);
        b.AddComponentParameter(311, "Config", _chartConfig);
        b.CloseComponent();

        b.OpenElement(312, "div");
        b.AddAttribute(313, "class", "short-link-detail__breakdowns");
        // Each breakdown becomes (name, formatted Sessions count) tuples; the list is null when
        // _stats is null, and RenderBreakdown treats that like an empty list.
        RenderBreakdown(
            b,
            "Referrers_Heading",
            "Referrers_Empty",
            "short-link-detail-referrers-empty",
            "Referrers_Col_Source",
            "Referrers_Col_Clicks",
            "short-link-detail-referrer-row",
            _stats?.Referrers.Select(r => (r.Source, r.Sessions.ToString("N0"))).ToList());
        RenderBreakdown(
            b,
            "Devices_Heading",
            "Devices_Empty",
            "short-link-detail-devices-empty",
            "Devices_Col_Platform",
            "Devices_Col_Clicks",
            "short-link-detail-device-row",
            _stats?.Devices.Select(d => (d.Platform, d.Sessions.ToString("N0"))).ToList());
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// A null value renders as an em dash, so a missing figure never leaves an empty tile.
    /// </summary>
    private void RenderTile(RenderTreeBuilder b, string labelKey, string? value)
    {
        b.OpenElement(350, "div");
        b.AddAttribute(351, "class", "short-link-detail__tile");
        b.OpenElement(352, "div");
        b.AddAttribute(353, "class", "short-link-detail__tile-label");
        b.AddContent(354, L[labelKey].Value);
        b.CloseElement();
        b.OpenElement(355, "div");
        b.AddAttribute(356, "class", "short-link-detail__tile-value");
        b.AddContent(357, value ?? "—");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// A two-column table driven entirely by resource keys and test ids, so one method serves both
    /// the referrer and device breakdowns; rows appear in the order given.
    /// </summary>
    private void RenderBreakdown(
        RenderTreeBuilder b,
        string headingKey,
        string emptyKey,
        string emptyTestId,
        string nameColumnKey,
        string clicksColumnKey,
        string rowTestId,
        List<(string Name, string Clicks)>? rows)
    {
        b.OpenElement(400, "div");
        b.AddAttribute(401, "class", "short-link-detail__breakdown");

        b.OpenElement(402, "h3");
        b.AddAttribute(403, "class", "short-link-detail__breakdown-heading");
        b.AddContent(404, L[headingKey].Value);
        b.CloseElement();

        if (rows is null || rows.Count == 0)
        {
            b.OpenElement(405, "p");
            b.AddAttribute(406, "class", "short-link-detail__empty");
            b.AddAttribute(407, "data-testid", emptyTestId);
            b.AddContent(408, L[emptyKey].Value);
            b.CloseElement();
        }
        else
        {
            b.OpenElement(409, "table");
            b.AddAttribute(410, "class", "short-link-detail__table");

            b.OpenElement(411, "thead");
            b.OpenElement(412, "tr");
            b.OpenElement(413, "th");
            b.AddContent(414, L[nameColumnKey].Value);
            b.CloseElement();
            b.OpenElement(415, "th");
            b.AddAttribute(416, "class", "short-link-detail__num-col");
            b.AddContent(417, L[clicksColumnKey].Value);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(418, "tbody");
            // Rows carry no key, so between renders the diff matches them by position in the list.
            foreach (var (name, clicks) in rows)
            {
                b.OpenElement(419, "tr");
                b.AddAttribute(420, "data-testid", rowTestId);
                b.OpenElement(421, "td");
                b.AddContent(422, name);
                b.CloseElement();
                b.OpenElement(423, "td");
                b.AddAttribute(424, "class", "short-link-detail__num-col");
                b.AddContent(425, clicks);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();

            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// A modal overlay labelled by its heading id; both buttons are disabled while _deleting so the
    /// dialog cannot be closed or confirmed twice during a request.
    /// </summary>
    private void RenderDeleteDialog(RenderTreeBuilder b)
    {
        b.OpenElement(500, "div");
        b.AddAttribute(501, "class", "confirm-dialog-overlay");
        b.AddAttribute(502, "role", "dialog");
        b.AddAttribute(503, "aria-modal", "true");
        b.AddAttribute(504, "aria-labelledby", "short-link-delete-title");

        b.OpenElement(505, "div");
        b.AddAttribute(506, "class", "confirm-dialog");
        // Stops clicks inside the panel from bubbling to the overlay element.
        b.AddEventStopPropagationAttribute(507, "onclick", true);

        b.OpenElement(508, "h2");
        b.AddAttribute(509, "class", "confirm-dialog__title");
        b.AddAttribute(510, "id", "short-link-delete-title");
        b.AddContent(511, L["Delete_ConfirmTitle"].Value);
        b.CloseElement();

        b.OpenElement(512, "p");
        b.AddAttribute(513, "class", "confirm-dialog__message");
        b.AddContent(514, L["Delete_Confirm"].Value);
        b.CloseElement();

        if (_deleteMessage != null)
        {
            b.OpenElement(515, "p");
            b.AddAttribute(516, "class", "short-link-detail__message err");
            b.AddAttribute(517, "data-testid", "short-link-detail-delete-message");
            b.AddContent(518, _deleteMessage);
            b.CloseElement();
        }

        b.OpenElement(519, "div");
        b.AddAttribute(520, "class", "confirm-dialog__actions");

        b.OpenElement(521, "button");
        b.AddAttribute(522, "class", "os-btn os-btn-outline");
        b.AddAttribute(523, "type", "button");
        // Cancel only hides the dialog; any old _deleteMessage stays until ShowDeleteConfirm
        // clears it.
        b.AddAttribute(524, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showDeleteConfirm = false));
        b.AddAttribute(525, "disabled", _deleting);
        b.AddContent(526, L["Confirm_Cancel"].Value);
        b.CloseElement();

        b.OpenElement(527, "button");
        b.AddAttribute(528, "class", "os-btn os-btn-danger");
        b.AddAttribute(529, "type", "button");
        b.AddAttribute(530, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteAsync));
        b.AddAttribute(531, "disabled", _deleting);
        b.AddAttribute(532, "data-testid", "short-link-detail-delete-confirm");
        // The confirm button reuses the Btn_Saving text while the delete request is pending.
        b.AddContent(533, _deleting ? L["Btn_Saving"].Value : L["Delete_ConfirmBtn"].Value);
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Runs its body only once, after the first render, which is why the page first shows the
    /// loading state. If the user lacks Links.Manage it returns before any API call, and _loading
    /// stays true.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        // Computed before the manage check, so the administrator flag is set even when no data is
        // loaded.
        _isAdministrator = PolicyRoleMap.IsAuthorized(
            "Links.Administer",
            AuthState.CurrentUser?.Roles);

        if (!IsAuthorizedForLinksManage())
            return;

        await LoadAsync();
    }

    /// <summary>
    /// Needs a logged-in user and the Links.Manage policy satisfied by the current user's roles.
    /// </summary>
    private bool IsAuthorizedForLinksManage()
    {
        if (!AuthState.IsLoggedIn)
            return false;

        return PolicyRoleMap.IsAuthorized("Links.Manage", AuthState.CurrentUser?.Roles);
    }

    /// <summary>
    /// Loads in two phases. The link is fetched, copied into the form fields and rendered first, so
    /// the form appears before stats arrive. If the API returns null, the not-found notice shows
    /// but stats are still requested. If the fetch throws, the error is logged with Id and subject
    /// and the not-found state shows.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            _link = await Api.GetShortLinkAsync(Id);
            _fDestination = _link?.DestinationUrl ?? "";
            _fLabel = _link?.Label ?? "";
            _fExpiresAt = _link is null ? "" : FormatExpiresAt(_link.ExpiresAt);
            _loading = false;
            StateHasChanged();

            // LoadStatsAsync catches its own errors, so a stats failure cannot reach this catch
            // and reset _link to null.
            await LoadStatsAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Short link detail load failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _link = null;
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The finally block rebuilds the chart and re-renders on success and failure alike; after a
    /// failure _stats is null and the chart is empty.
    /// </summary>
    private async Task LoadStatsAsync()
    {
        try
        {
            _stats = await Api.GetShortLinkClickStatsAsync(Id);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Short link click-stats load failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _stats = null;
        }
        finally
        {
            BuildChartConfig();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Labels and values come from the same DailySeries in the same order, so index i of each
    /// describes the same day; labels use the MMM d pattern in the current culture. With null stats
    /// both lists are empty and the chart has no points.
    /// </summary>
    private void BuildChartConfig()
    {
        var labels = _stats?.DailySeries.Select(p => p.Day.ToString("MMM d")).ToList() ?? [];
        var values = _stats?.DailySeries.Select(p => (double)p.Clicks).ToList() ?? [];
        _chartConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Area,
            labels,
            new[] { new AnalyticsSeries("Clicks", values) },
            300);
    }

    /// <summary>
    /// A blank destination sets the message and returns; the EventCallback was created with this
    /// component as receiver, so it re-renders after the handler and the message appears. The
    /// request sends the trimmed destination, a null label when blank, IsActive unchanged from
    /// _link, and an expiry that is null when the date is empty or unparseable.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_link is null)
            return;

        if (string.IsNullOrWhiteSpace(_fDestination))
        {
            _message = L["Msg_DestinationRequired"];
            return;
        }

        _saving = true;
        _message = null;
        // Renders before the await so the disabled button and saving label show while the request
        // is pending.
        StateHasChanged();

        try
        {
            var dto = new ShortLinkUpdateRequestDto(
                _fDestination.Trim(),
                string.IsNullOrWhiteSpace(_fLabel) ? null : _fLabel.Trim(),
                _link.IsActive,
                ParseExpiresAt(_fExpiresAt));

            var result = await Api.UpdateShortLinkAsync(Id, dto);
            // A missing Link counts as a failure even when Success is set; ErrorCode chooses the
            // message, and any unknown code gets the generic one.
            if (!result.Success || result.Link is null)
            {
                _message = result.ErrorCode switch
                {
                    "bad_request" => L["Msg_SaveBadRequest"],
                    "not_found" => L["Msg_SaveNotFound"],
                    _ => L["Msg_SaveFailed"],
                };
                return;
            }

            // The form is refilled from the server's copy, so whatever the server stored replaces
            // the typed text.
            _link = result.Link;
            _fDestination = _link.DestinationUrl;
            _fLabel = _link.Label ?? "";
            _fExpiresAt = FormatExpiresAt(_link.ExpiresAt);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Short link save failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _message = L["Msg_SaveFailed"];
        }
        finally
        {
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The request is built from _link's stored values with IsActive negated; the checkbox's event
    /// value and the form fields are not read. On success the form fields are overwritten from the
    /// server's copy, so unsaved edits in them are replaced. Only not_found gets its own error
    /// text.
    /// </summary>
    private async Task ToggleActiveAsync(ChangeEventArgs e)
    {
        if (_link is null)
            return;

        _togglingActive = true;
        _message = null;
        StateHasChanged();

        try
        {
            var dto = new ShortLinkUpdateRequestDto(
                _link.DestinationUrl,
                _link.Label,
                !_link.IsActive,
                _link.ExpiresAt);

            var result = await Api.UpdateShortLinkAsync(Id, dto);
            if (!result.Success || result.Link is null)
            {
                _message = result.ErrorCode == "not_found" ? L["Msg_SaveNotFound"] : L["Msg_SaveFailed"];
                return;
            }

            _link = result.Link;
            _fDestination = _link.DestinationUrl;
            _fLabel = _link.Label ?? "";
            _fExpiresAt = FormatExpiresAt(_link.ExpiresAt);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Short link active-toggle failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _message = L["Msg_SaveFailed"];
        }
        finally
        {
            _togglingActive = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears any earlier delete error so reopening starts clean; the EventCallback re-renders to
    /// show the dialog.
    /// </summary>
    private void ShowDeleteConfirm()
    {
        _deleteMessage = null;
        _showDeleteConfirm = true;
    }

    /// <summary>
    /// If the API returns false or throws, an error shows and the dialog stays open; on success the
    /// page navigates back to the list. The finally block also runs after that navigation call.
    /// </summary>
    private async Task ConfirmDeleteAsync()
    {
        _deleting = true;
        _deleteMessage = null;
        StateHasChanged();

        try
        {
            var ok = await Api.DeleteShortLinkAsync(Id);
            if (!ok)
            {
                _deleteMessage = L["Msg_DeleteFailed"];
                return;
            }

            Navigation.NavigateTo("/management/short-links", forceLoad: false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Short link delete failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _deleteMessage = L["Msg_DeleteFailed"];
        }
        finally
        {
            _deleting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds the absolute link from the code and asks a JS function to copy it; only a true result
    /// shows the check icon, which resets after 2000 ms. A false result leaves the UI unchanged.
    /// </summary>
    private async Task CopyAsync()
    {
        if (_link is null)
            return;

        try
        {
            var url = $"https://go.example/{_link.Code}";
            var ok = await JS.InvokeAsync<bool>("garrelorShare.copy", url);
            if (ok)
            {
                _copied = true;
                StateHasChanged();
                await Task.Delay(2000);
                _copied = false;
                StateHasChanged();
            }
        }
        catch
        {
            // Clipboard write failed or JS interop unavailable — silent.
        }
    }

    private void OnExpiresAtChanged(ChangeEventArgs e)
    {
        _fExpiresAt = e.Value?.ToString() ?? "";
    }

    /// <summary>
    /// Empty or unparseable input makes TryParse fail and returns null, which SaveAsync sends as no
    /// expiry.
    /// </summary>
    private static DateTime? ParseExpiresAt(string input)
    {
        // <input type="date"> always emits ISO yyyy-MM-dd (locale-independent), so the
        // fixed invariant pattern round-trips its value correctly regardless of the
        // viewer's culture. Expires at end-of-selected-day in UTC per ShortLinkExpiry's
        // wall-clock semantics.
        if (!DateOnly.TryParse(input, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            return null;
        // TimeOnly.MinValue gives 00:00 of the picked day, and AddDays(1) moves to 00:00 of the
        // next day, so picking day D sends the start of D+1.
        return date.ToDateTime(TimeOnly.MinValue).AddDays(1);
    }

    /// <summary>
    /// A null expiry leaves the date input empty; otherwise this undoes the shift made in
    /// ParseExpiresAt.
    /// </summary>
    private static string FormatExpiresAt(DateTime? expiresAt)
    {
        // Project legacy convention: "ExpiresAt on March 15" means the link is still
        // alive through all of March 15. The DB stores the projected end-of-day UTC
        // (March 16 00:00 UTC), so the date input must show that value minus one day.
        if (expiresAt is null)
            return "";
        // The date-only pattern drops the time, so a stored 00:00 on D+1 shows as D, and parsing
        // that text again gives the same 00:00 on D+1.
        return expiresAt.Value.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Expiry is checked first, against the current UTC time, so an expired link gets expired even
    /// when IsActive is true; otherwise the class follows IsActive.
    /// </summary>
    private string StatusBadgeClass()
    {
        if (_link is null)
            return "inactive";
        if (GarreLor.Domain.ShortLinks.ShortLinkExpiry.IsExpired(_link.ExpiresAt, DateTime.UtcNow))
            return "expired";
        return _link.IsActive ? "active" : "inactive";
    }

    /// <summary>
    /// Checks in the same order as StatusBadgeClass so the badge's text and style always agree;
    /// keep the two methods in step.
    /// </summary>
    private string StatusBadgeText()
    {
        if (_link is null)
            return "";
        if (GarreLor.Domain.ShortLinks.ShortLinkExpiry.IsExpired(_link.ExpiresAt, DateTime.UtcNow))
            return L["Status_Expired"];
        return _link.IsActive ? L["Status_Active"] : L["Status_Inactive"];
    }
}
