/*
 * Builds the moderation report queue page by hand with a RenderTreeBuilder and runs it from three
 * async handlers that share the fields below. OnInitializedAsync, every filter change and the
 * Retry button go through ReloadAsync, which always fetches page 1. The pager goes through
 * GoToPageAsync, which fetches the page asked for. A row action posts a decision through
 * DecideAsync and, on success, refetches the current page. Each fetch sends the Status and Kind
 * filters through NormaliseEmpty, stores the result in _paged, clears _isLoading and re-renders,
 * so the Build methods only read state and never fetch.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Markup;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Moderation;

namespace GarreLor.App.Shared.Pages.Moderation;

/// <summary>
/// Full content-moderation report queue at <c>/moderation/reports</c>. Gated on the
/// <c>Community.Manage</c> policy via <c>AuthGate</c>. Renders the report queue, including
/// pre-publication hold reports; the optional Status / Kind drop-downs narrow the result
/// server-side and re-fetch. Empty Status / Kind = all; pagination uses a "‹ page / total ›" shape.
/// Pending hold reports get Approve / Reject buttons, other pending or auto-disabled reports get
/// Disable / Warn / Dismiss, and actioned or auto-disabled reports can be re-enabled.
/// </summary>
[Route("/moderation/reports")]
public class Reports : ComponentBase
{
    /// <summary>
    /// Used only to choose the View link's target attribute through InAppLink.NewTabTarget.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<Reports> Logger { get; set; } = default!;
    /// <summary>
    /// Supplies every visible string on the page, from headings and buttons to the labels that
    /// StatusLabel, KindLabel and ViewUnavailableReason choose.
    /// </summary>
    [Inject] private IStringLocalizer<ReportResource> L { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    // Default filter: pending only — the queue an operator opens to act on.
    private string _status = "pending";
    /// <summary>
    /// Null means any kind. The "All" option can also leave an empty string here, and
    /// NormaliseEmpty sends either one to the API as null.
    /// </summary>
    private string? _kind = null;
    /// <summary>
    /// The page last requested, set before each fetch. The pager reads _paged.Page from the
    /// response instead.
    /// </summary>
    private int _page = 1;
    private const int PageSize = 25;
    /// <summary>
    /// Starts true so that the first render, before OnInitializedAsync's fetch returns, shows the
    /// loading line rather than the empty-queue message.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// An empty placeholder (page 1, total 0) so _paged is never null and the markup can read
    /// Items, Page, TotalPages and HasNext without checks. If the first fetch fails, this
    /// placeholder stays, and the queue shows the empty message under the error strip.
    /// </summary>
    private PagedResult<AdminReportDto> _paged = new(Array.Empty<AdminReportDto>(), 1, PageSize, 0);
    // True when the datasource couldn't be reached — rendered as an error strip with a retry button.
    private bool _loadFailed;

    // Scoped-CSS attribute that ties this page's markup to its stylesheet.
    private const string CssScope = "b-gfg17skk3v";

    /// <summary>
    /// Status option values in display order, sent to the API as they are. Each needs an arm in
    /// StatusLabel or the raw value shows as its label. BuildReportRow compares r.Status against
    /// these same literals.
    /// </summary>
    private static readonly string[] StatusValues = { "pending", "actioned", "dismissed", "auto-disabled" };
    /// <summary>
    /// Kind option values in display order. KindLabel and ViewUnavailableReason both switch on
    /// these strings, so a new kind needs an arm in each or it falls back to their default arms.
    /// </summary>
    private static readonly string[] KindValues = { "author", "story", "cover", "chapter", "comment", "writingprompt" };

    /// <summary>
    /// The sequence numbers in every Build method are fixed literals that Blazor's diff uses to
    /// match frames between renders. Keep them constant per call site; loops reuse the same numbers
    /// on each pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The browser title is the localized queue title followed by a fixed suffix.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Report_Queue_Title"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");
        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Community.Manage");
        builder.AddComponentParameter(7, "DeniedTestId", "moderation-gate-denied");
        // The page body is passed to AuthGate as a RenderFragment, so BuildGatedContent runs only
        // when AuthGate renders its ChildContent.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildGatedContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the header and then a content block, with the error strip above the filters and the
    /// queue. Filters and queue still render after a failed load and show whatever _paged last
    /// held.
    /// </summary>
    private void BuildGatedContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "moderation-page os-page");
        builder.AddAttribute(12, "data-testid", "moderation-reports-page");
        builder.AddAttribute(13, CssScope);

        builder.OpenElement(14, "header");
        builder.AddAttribute(15, "class", "os-page__header");
        builder.AddAttribute(16, CssScope);
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "os-page__back-btn");
        builder.AddAttribute(19, "type", "button");
        // Returns to the moderation landing route. The button holds only an icon, so its
        // accessible name comes from the aria-label below.
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/moderation")));
        builder.AddAttribute(21, "aria-label", L["Report_Nav_Section"].Value);
        builder.AddAttribute(22, CssScope);
        // Raw markup strings don't go through AddAttribute, so the SVG carries the same scope
        // attribute as CssScope written into the string itself. Markup strings further down do the
        // same.
        builder.AddMarkupContent(23, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-gfg17skk3v><path d=\"M19 12H5M12 5l-7 7 7 7\" b-gfg17skk3v></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(24, " ");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "os-page__header-text");
        builder.AddAttribute(27, CssScope);
        builder.OpenElement(28, "h1");
        builder.AddAttribute(29, "class", "os-page__title");
        builder.AddAttribute(30, CssScope);
        builder.AddContent(31, L["Report_Queue_Title"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "os-page__content");
        builder.AddAttribute(34, CssScope);
        // Shown only while _loadFailed is set. The next successful fetch in ReloadAsync or
        // GoToPageAsync clears it.
        if (_loadFailed)
        {
            BuildErrorStrip(builder);
        }
        BuildFilters(builder);
        BuildQueue(builder);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildErrorStrip(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "section");
        builder.AddAttribute(41, "class", "os-page__section moderation-page__error-strip");
        // A polite live region, so screen readers announce the failure when the strip appears.
        builder.AddAttribute(42, "aria-live", "polite");
        builder.AddAttribute(43, CssScope);
        builder.OpenElement(44, "h2");
        builder.AddAttribute(45, "class", "os-page__section-heading");
        builder.AddAttribute(46, CssScope);
        builder.AddContent(47, L["Admin_LoadFailed_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(48, "p");
        builder.AddAttribute(49, CssScope);
        builder.AddContent(50, L["Admin_LoadFailed_Body"].Value);
        builder.CloseElement();
        builder.OpenElement(51, "button");
        builder.AddAttribute(52, "class", "os-btn os-btn-outline");
        builder.AddAttribute(53, "type", "button");
        // Retry calls ReloadAsync, which starts again at page 1 rather than the page that failed.
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        builder.AddAttribute(55, CssScope);
        builder.AddContent(56, L["Admin_RetryButton"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(60, "section");
        builder.AddAttribute(61, "class", "os-page__section");
        builder.AddAttribute(62, CssScope);
        builder.OpenElement(63, "h2");
        builder.AddAttribute(64, "class", "os-page__section-heading");
        builder.AddAttribute(65, CssScope);
        builder.AddContent(66, L["Report_Queue_Filters_Heading"].Value);
        builder.CloseElement();
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "moderation-page__filters");
        builder.AddAttribute(69, CssScope);

        // Status filter
        builder.OpenElement(70, "label");
        builder.AddAttribute(71, CssScope);
        builder.AddContent(72, L["Report_Queue_FilterStatus"].Value);
        builder.AddMarkupContent(73, " ");
        builder.OpenElement(74, "select");
        builder.AddAttribute(75, "class", "os-input");
        builder.AddAttribute(76, "value", BindConverter.FormatValue(_status));
        // The binder stores the chosen string before ReloadAsync runs, so the fetch already sees
        // the new filter. Passing _status as the current value keeps the binder in step with the
        // field.
        builder.AddAttribute(77, "onchange", EventCallback.Factory.CreateBinder(this, async (string value) =>
        {
            _status = value;
            await ReloadAsync();
        }, _status));
        // Marks this onchange handler as the one that updates "value", the usual pairing for
        // two-way binding on a select.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(78, CssScope);
        builder.OpenElement(79, "option");
        // An attribute with no value renders as an empty value, so choosing "All" yields an empty
        // string, which NormaliseEmpty turns into no filter.
        builder.AddAttribute(80, "value");
        builder.AddAttribute(81, CssScope);
        builder.AddContent(82, L["Report_Queue_FilterAll"].Value);
        builder.CloseElement();
        // One option per StatusValues entry, labelled through StatusLabel. Sequence numbers 83–86
        // repeat on every pass.
        foreach (var status in StatusValues)
        {
            builder.OpenElement(83, "option");
            builder.AddAttribute(84, "value", status);
            builder.AddAttribute(85, CssScope);
            builder.AddContent(86, StatusLabel(status));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(87, " ");

        // Kind filter
        builder.OpenElement(90, "label");
        builder.AddAttribute(91, CssScope);
        builder.AddContent(92, L["Report_Queue_FilterKind"].Value);
        builder.AddMarkupContent(93, " ");
        builder.OpenElement(94, "select");
        builder.AddAttribute(95, "class", "os-input");
        builder.AddAttribute(96, "value", BindConverter.FormatValue(_kind));
        // This binder takes string? so _kind can hold null. Otherwise it follows the status
        // binder: store the value, then reload from page 1.
        builder.AddAttribute(97, "onchange", EventCallback.Factory.CreateBinder(this, async (string? value) =>
        {
            _kind = value;
            await ReloadAsync();
        }, _kind));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(98, CssScope);
        builder.OpenElement(99, "option");
        builder.AddAttribute(100, "value");
        builder.AddAttribute(101, CssScope);
        builder.AddContent(102, L["Report_Queue_FilterAll"].Value);
        builder.CloseElement();
        foreach (var kind in KindValues)
        {
            builder.OpenElement(103, "option");
            builder.AddAttribute(104, "value", kind);
            builder.AddAttribute(105, CssScope);
            builder.AddContent(106, KindLabel(kind));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildQueue(RenderTreeBuilder builder)
    {
        builder.OpenElement(110, "section");
        builder.AddAttribute(111, "class", "os-page__section");
        builder.AddAttribute(112, CssScope);
        builder.OpenElement(113, "h2");
        builder.AddAttribute(114, "class", "os-page__section-heading");
        builder.AddAttribute(115, CssScope);
        builder.AddContent(116, L["Report_Queue_Title"].Value);
        builder.CloseElement();

        // Checked in order: loading wins over any rows still in _paged, then the empty message,
        // then the table.
        if (_isLoading)
        {
            builder.AddMarkupContent(117, "<p class=\"moderation-page__loading\" b-gfg17skk3v>Loading…</p>");
        }
        else if (_paged.Items.Count == 0)
        {
            builder.OpenElement(118, "p");
            builder.AddAttribute(119, "class", "moderation-page__empty");
            builder.AddAttribute(120, CssScope);
            builder.AddContent(121, L["Report_Queue_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "moderation-page__table-wrap");
            builder.AddAttribute(124, CssScope);
            builder.OpenElement(125, "table");
            builder.AddAttribute(126, "class", "moderation-table");
            builder.AddAttribute(127, CssScope);
            // Eight header columns. The comment row's colspan of 8 in BuildReportRow must change
            // with them.
            builder.AddMarkupContent(128, "<thead b-gfg17skk3v><tr b-gfg17skk3v><th b-gfg17skk3v>Id</th><th b-gfg17skk3v>Kind</th><th b-gfg17skk3v>Target</th><th b-gfg17skk3v>Reason</th><th b-gfg17skk3v>Reporter</th><th b-gfg17skk3v>Status</th><th b-gfg17skk3v>Submitted</th><th b-gfg17skk3v>Actions</th></tr></thead>");
            builder.OpenElement(129, "tbody");
            builder.AddAttribute(130, CssScope);
            foreach (var r in _paged.Items)
            {
                BuildReportRow(builder, r);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The pager is drawn only when rows exist, so an empty result shows neither table nor
            // pager.
            BuildPager(builder);
        }

        builder.CloseElement();
    }

    private void BuildReportRow(RenderTreeBuilder builder, AdminReportDto r)
    {
        // Hold status comes only from the reporter email, through
        // PrePublicationReview.IsHoldReport. DecideAsync repeats the same test to choose its
        // failure message.
        var isHold = PrePublicationReview.IsHoldReport(r.ReporterEmail);

        builder.OpenElement(140, "tr");
        // Hold rows get their own test id, and the Kind cell gets a badge below.
        builder.AddAttribute(141, "data-testid", isHold ? "report-row-hold" : "report-row");
        builder.AddAttribute(142, CssScope);

        // Id
        builder.OpenElement(143, "td");
        builder.AddAttribute(144, CssScope);
        builder.AddContent(145, r.Id);
        builder.CloseElement();

        // Kind (+ hold badge)
        builder.OpenElement(146, "td");
        builder.AddAttribute(147, CssScope);
        builder.AddContent(148, KindLabel(r.TargetKind));
        if (isHold)
        {
            builder.AddMarkupContent(149, "<br b-gfg17skk3v>");
            builder.OpenElement(150, "span");
            builder.AddAttribute(151, "class", "os-badge os-badge-warning");
            builder.AddAttribute(152, "data-testid", "report-hold-badge");
            builder.AddAttribute(153, CssScope);
            builder.AddContent(154, L["Report_Queue_HoldBadge"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Target
        builder.OpenElement(155, "td");
        builder.AddAttribute(156, CssScope);
        builder.AddContent(157, "#");
        builder.AddContent(158, r.TargetId);
        // Example: TargetId 42, TargetVersionId 3, RootStoryId 7 render as "#42 (v3) · root 7".
        // When RootStoryId is null or equals 42, the root part is left out.
        if (r.TargetVersionId is int version)
        {
            builder.OpenElement(159, "span");
            builder.AddAttribute(160, CssScope);
            builder.AddContent(161, $" (v{version})");
            builder.CloseElement();
        }
        if (r.RootStoryId is int root && root != r.TargetId)
        {
            builder.OpenElement(162, "span");
            builder.AddAttribute(163, CssScope);
            builder.AddContent(164, " · root ");
            builder.AddContent(165, root);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Reason
        builder.OpenElement(166, "td");
        builder.AddAttribute(167, CssScope);
        builder.AddContent(168, r.Reason);
        builder.CloseElement();

        // Reporter
        builder.OpenElement(169, "td");
        builder.AddAttribute(170, CssScope);
        builder.AddContent(171, r.ReporterEmail);
        // The name line appears if either part has text. Joining with a space and trimming drops
        // the stray space, so first "Ann" with no last name shows "Ann".
        if (!string.IsNullOrWhiteSpace(r.ReporterFirstName) || !string.IsNullOrWhiteSpace(r.ReporterLastName))
        {
            builder.AddMarkupContent(172, "<br b-gfg17skk3v>");
            builder.OpenElement(173, "small");
            builder.AddAttribute(174, CssScope);
            builder.AddContent(175, (r.ReporterFirstName + " " + r.ReporterLastName).Trim());
            builder.CloseElement();
        }
        // The user id line is optional, like the name line.
        if (!string.IsNullOrWhiteSpace(r.ReporterUserId))
        {
            builder.AddMarkupContent(176, "<br b-gfg17skk3v>");
            builder.OpenElement(177, "small");
            builder.AddAttribute(178, CssScope);
            builder.AddContent(179, r.ReporterUserId);
            builder.CloseElement();
        }
        // The IP line is always drawn.
        builder.AddMarkupContent(180, "<br b-gfg17skk3v>");
        builder.OpenElement(181, "small");
        builder.AddAttribute(182, CssScope);
        builder.AddContent(183, r.ReporterIp);
        builder.CloseElement();
        builder.CloseElement();

        // Status
        builder.OpenElement(184, "td");
        builder.AddAttribute(185, CssScope);
        builder.AddContent(186, StatusLabel(r.Status));
        builder.CloseElement();

        // Submitted
        builder.OpenElement(187, "td");
        builder.AddAttribute(188, CssScope);
        // CreatedAt is converted to local time and formatted with "g", the current culture's short
        // date and short time pattern.
        builder.AddContent(189, r.CreatedAt.ToLocalTime().ToString("g"));
        builder.CloseElement();

        // Actions
        builder.OpenElement(190, "td");
        builder.AddAttribute(191, "class", "moderation-table__actions");
        builder.AddAttribute(192, CssScope);
        // View is a real link only when the report carries a TargetUrl. Otherwise it is a span
        // styled as a button, marked aria-disabled, with a tooltip from ViewUnavailableReason that
        // depends on the kind.
        if (!string.IsNullOrWhiteSpace(r.TargetUrl))
        {
            builder.OpenElement(193, "a");
            builder.AddAttribute(194, "class", "os-btn os-btn-outline");
            builder.AddAttribute(195, "href", r.TargetUrl);
            builder.AddAttribute(196, "target", InAppLink.NewTabTarget(Services));
            // rel=noopener keeps the opened page from reaching this window through window.opener.
            builder.AddAttribute(197, "rel", "noopener");
            builder.AddAttribute(198, "data-testid", "report-view-link");
            builder.AddAttribute(199, CssScope);
            builder.AddContent(200, L["Report_Queue_Action_View"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(201, "span");
            builder.AddAttribute(202, "class", "os-btn os-btn-outline moderation-table__action--disabled");
            builder.AddAttribute(203, "aria-disabled", "true");
            builder.AddAttribute(204, "title", ViewUnavailableReason(r.TargetKind));
            builder.AddAttribute(205, "data-testid", "report-view-unavailable");
            builder.AddAttribute(206, CssScope);
            builder.AddContent(207, L["Report_Queue_Action_View"].Value);
            builder.CloseElement();
        }

        // Buttons follow the hold flag and status. A pending hold gets Approve ("dismiss") and
        // Reject ("disable"). A pending non-hold gets Disable, Warn and Dismiss. Auto-disabled,
        // hold or not, gets those three plus Re-enable from the check below. Actioned gets only
        // Re-enable, and dismissed gets only View.
        if (isHold && r.Status == "pending")
        {
            builder.OpenElement(208, "button");
            builder.AddAttribute(209, "class", "os-btn os-btn-primary");
            builder.AddAttribute(210, "data-testid", "report-hold-approve");
            // Each lambda captures this row's r, so a click acts on the report the row was drawn
            // for.
            builder.AddAttribute(211, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecideAsync(r, "dismiss")));
            builder.AddAttribute(212, CssScope);
            builder.AddContent(213, L["Report_Queue_Action_Approve"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(214, " ");
            builder.OpenElement(215, "button");
            builder.AddAttribute(216, "class", "os-btn os-btn-outline");
            builder.AddAttribute(217, "data-testid", "report-hold-reject");
            builder.AddAttribute(218, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecideAsync(r, "disable")));
            builder.AddAttribute(219, CssScope);
            builder.AddContent(220, L["Report_Queue_Action_Reject"].Value);
            builder.CloseElement();
        }
        else if (r.Status == "pending" || r.Status == "auto-disabled")
        {
            builder.OpenElement(221, "button");
            builder.AddAttribute(222, "class", "os-btn os-btn-outline");
            builder.AddAttribute(223, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecideAsync(r, "disable")));
            builder.AddAttribute(224, CssScope);
            builder.AddContent(225, L["Report_Queue_Action_Disable"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(226, " ");
            builder.OpenElement(227, "button");
            builder.AddAttribute(228, "class", "os-btn os-btn-outline");
            builder.AddAttribute(229, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecideAsync(r, "warn")));
            builder.AddAttribute(230, CssScope);
            builder.AddContent(231, L["Report_Queue_Action_Warn"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(232, " ");
            builder.OpenElement(233, "button");
            builder.AddAttribute(234, "class", "os-btn os-btn-outline");
            builder.AddAttribute(235, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecideAsync(r, "dismiss")));
            builder.AddAttribute(236, CssScope);
            builder.AddContent(237, L["Report_Queue_Action_Dismiss"].Value);
            builder.CloseElement();
        }

        // A separate if rather than else-if, so auto-disabled rows get Re-enable next to the
        // Disable / Warn / Dismiss set.
        if (r.Status == "actioned" || r.Status == "auto-disabled")
        {
            builder.OpenElement(238, "button");
            builder.AddAttribute(239, "class", "os-btn os-btn-outline");
            builder.AddAttribute(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecideAsync(r, "reenable")));
            builder.AddAttribute(241, CssScope);
            builder.AddContent(242, L["Report_Queue_Action_Reenable"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        // An optional reporter comment appears as a second row under its report, spanning all
        // eight columns.
        if (!string.IsNullOrWhiteSpace(r.Comment))
        {
            builder.OpenElement(243, "tr");
            builder.AddAttribute(244, "class", "moderation-table__comment-row");
            builder.AddAttribute(245, CssScope);
            builder.OpenElement(246, "td");
            builder.AddAttribute(247, "colspan", "8");
            builder.AddAttribute(248, CssScope);
            builder.OpenElement(249, "em");
            builder.AddAttribute(250, CssScope);
            builder.AddContent(251, r.Comment);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The buttons and the "page / total" text read _paged, the last response, e.g. "2 / 5".
    /// Previous is disabled at page 1 or below, and Next when HasNext is false.
    /// </summary>
    private void BuildPager(RenderTreeBuilder builder)
    {
        builder.OpenElement(260, "div");
        builder.AddAttribute(261, "class", "moderation-page__pager");
        builder.AddAttribute(262, CssScope);
        builder.OpenElement(263, "button");
        builder.AddAttribute(264, "class", "os-btn os-btn-outline");
        // A bool attribute value: Blazor writes "disabled" when true and omits it when false.
        builder.AddAttribute(265, "disabled", _paged.Page <= 1);
        builder.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(_paged.Page - 1)));
        builder.AddAttribute(267, CssScope);
        builder.AddMarkupContent(268, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(269, " ");
        builder.OpenElement(270, "span");
        builder.AddAttribute(271, CssScope);
        builder.AddContent(272, _paged.Page);
        builder.AddContent(273, " / ");
        builder.AddContent(274, _paged.TotalPages);
        builder.CloseElement();
        builder.AddMarkupContent(275, " ");
        builder.OpenElement(276, "button");
        builder.AddAttribute(277, "class", "os-btn os-btn-outline");
        builder.AddAttribute(278, "disabled", !_paged.HasNext);
        builder.AddAttribute(279, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(_paged.Page + 1)));
        builder.AddAttribute(280, CssScope);
        builder.AddMarkupContent(281, "›");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The first fetch uses the field defaults: pending, any kind, page 1.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await ReloadAsync();
    }

    // A `<select>` change must re-fetch the FIRST page of the new filter set, not stay parked on
    // a (possibly now-invalid) page number from the previous filter.
    private async Task ReloadAsync()
    {
        // Read before the await, so every log line and the telemetry record the sign-in state as
        // of the start of the request.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation("Reports OnInitializedAsync — loading data signedIn={SignedIn} sub={Sub}", wasLoggedInAtStart, AuthState.CurrentUser?.Sub);

        _isLoading = true;
        // Filter changes and retries always return to the first page.
        _page = 1;
        try
        {
            // On failure _paged keeps its previous value, so rows from an earlier filter can stay
            // on screen beside the error strip.
            _paged = await Api.GetAdminReportsAsync(NormaliseEmpty(_status), NormaliseEmpty(_kind), page: _page, pageSize: PageSize);
            _loadFailed = false;
        }
        catch (Exception ex)
        {
            // Expected authorization/session denials are a local fallback only (debug log, no
            // telemetry); genuine unexpected failures keep the full Error + capture dev trail.
            _loadFailed = true;
            if (ApiAuthorizationDenial.IsDenial(ex))
                Logger.LogDebug(ex, "Reports OnInitializedAsync — load failed signedIn={SignedIn} sub={Sub}", wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            else
            {
                Logger.LogError(ex, "Reports OnInitializedAsync — load failed signedIn={SignedIn} sub={Sub}", wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
                // Unexpected failures go to telemetry with the route and the start-of-request
                // sign-in state. Sub is replaced by "(none)" when no user is present.
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
                {
                    ["page"] = "/moderation/reports",
                    ["signedInAtStart"] = wasLoggedInAtStart,
                    ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
                });
            }
            // Raised on both paths, denial or not. Each failure gets a fresh Id built from the
            // current UTC ticks.
            Toast.Show(new ToastNotification(
                Id: $"reports-load-failed-{DateTime.UtcNow.Ticks}",
                Title: L["Admin_LoadFailed_Title"],
                Body: L["Admin_LoadFailed_Body"],
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            // Runs on success and failure alike, so the loading line never sticks. The explicit
            // re-render covers both outcomes.
            _isLoading = false;
            StateHasChanged();
        }
    }

    // Paging — the Status / Kind filters ride every fetch.
    private async Task GoToPageAsync(int page)
    {
        // Like ReloadAsync, a failed page fetch sets _loadFailed and raises the toast; _paged keeps
        // the last fetched page.
        _isLoading = true;
        // Invoked from a click, ComponentBase renders once this method yields at the fetch, so the
        // loading line replaces the table while the request is pending.
        try
        {
            _ = AuthState.IsLoggedIn;
            // Clamped to at least 1, e.g. 0 becomes 1. No upper bound is applied here; the Next
            // button is disabled when HasNext is false.
            _page = Math.Max(1, page);
            // _page is set before the fetch, so after a failure it names the requested page while
            // _paged still holds the previous one.
            _paged = await Api.GetAdminReportsAsync(NormaliseEmpty(_status), NormaliseEmpty(_kind), page: _page, pageSize: PageSize);
            _loadFailed = false;
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            if (ApiAuthorizationDenial.IsDenial(ex))
                Logger.LogDebug(ex, "Reports GoToPageAsync — load failed page={Page}", _page);
            else
            {
                Logger.LogError(ex, "Reports GoToPageAsync — load failed page={Page}", _page);
                // The telemetry context here carries only the route.
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
                {
                    ["page"] = "/moderation/reports",
                });
            }
            Toast.Show(new ToastNotification(
                Id: $"reports-load-failed-{DateTime.UtcNow.Ticks}",
                Title: L["Admin_LoadFailed_Title"],
                Body: L["Admin_LoadFailed_Body"],
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    // Disable/dismiss/warn/reenable flow. On success refetches the SAME page; failure toasts.
    private async Task DecideAsync(AdminReportDto r, string action)
    {
        _ = AuthState.IsLoggedIn;
        // Sends one of "disable", "warn", "dismiss" or "reenable" with the report id. The API
        // answers with a bool, not an exception, for a refused decision.
        var ok = await Api.DecideReportAsync(r.Id, new AdminReportDecisionDto(action, null));
        if (!ok)
        {
            // A HELD report's "Approve" button sends "dismiss"; its failure message is
            // hold-specific.
            var isHold = action == "dismiss" && PrePublicationReview.IsHoldReport(r.ReporterEmail);
            // Only a failed hold Approve gets the hold message. A failed hold Reject sends
            // "disable" and gets the general body.
            Toast.Show(new ToastNotification(
                Id: $"mod-decide-fail-{DateTime.UtcNow.Ticks}",
                Title: L["Report_ToastError_Title"],
                Body: isHold ? L["Report_Queue_HoldApproveFailed"] : L["Report_ToastError_Body"],
                ActionUrl: null,
                Type: "error"));
            // Nothing is refetched on failure, so the row stays as it was drawn.
            return;
        }
        // Refetches _page with the current filters through GoToPageAsync, so the decided row can
        // drop out of a status-filtered list, and that method's loading and failure handling
        // applies.
        await GoToPageAsync(_page);
    }

    // "" → null so the API treats it as "no filter". <select> renders an empty <option value=""> for "All".
    private static string? NormaliseEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s;

    /// <summary>
    /// Known kinds get localized labels. Any other value is shown as it arrives, e.g. an unlisted
    /// kind "poll" displays as "poll".
    /// </summary>
    private string KindLabel(string kind) => kind switch
    {
        "author" => L["Report_Kind_Author"],
        "story" => L["Report_Kind_Story"],
        "cover" => L["Report_Kind_Cover"],
        "chapter" => L["Report_Kind_Chapter"],
        "comment" => L["Report_Kind_Comment"],
        "writingprompt" => L["Report_Kind_WritingPrompt"],
        _ => kind,
    };

    /// <summary>
    /// Tooltip for a View button with no URL. The five content kinds share the deleted message,
    /// writingprompt has its own, and any other kind gets the unknown message.
    /// </summary>
    private string ViewUnavailableReason(string kind) => kind switch
    {
        "author" => L["Report_Queue_View_Unavailable_Deleted"],
        "story" => L["Report_Queue_View_Unavailable_Deleted"],
        "cover" => L["Report_Queue_View_Unavailable_Deleted"],
        "chapter" => L["Report_Queue_View_Unavailable_Deleted"],
        "comment" => L["Report_Queue_View_Unavailable_Deleted"],
        "writingprompt" => L["Report_Queue_View_Unavailable_Prompt"],
        _ => L["Report_Queue_View_Unavailable_Unknown"],
    };

    /// <summary>
    /// Known statuses get localized labels. Any other value is shown as the raw status string.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "pending" => L["Report_Queue_Status_Pending"],
        "actioned" => L["Report_Queue_Status_Actioned"],
        "dismissed" => L["Report_Queue_Status_Dismissed"],
        "auto-disabled" => L["Report_Queue_Status_AutoDisabled"],
        _ => status,
    };
}
