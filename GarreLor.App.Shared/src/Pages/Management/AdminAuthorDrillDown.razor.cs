/*
 * Renders a drill-down page for one author's revenue share and loads its data by the integer
 * author id taken from the route. OnParametersSetAsync calls LoadAsync, which fetches a single
 * AdminAuthorDrillDownDto from the API client and stores it with the _loading and _loadFailed
 * flags. BuildRenderTree then chooses one of four states from those fields: the error strip with a
 * retry button, a loading line, a not-found line, or the full view. The full view has KPI tiles, a
 * ledger table, a payouts table and an audit table. A CancellationTokenSource shared by LoadAsync
 * and Dispose makes sure only the newest load changes the fields and triggers a render. Money is
 * held as long cents and shown through FormatEur.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Per-author drill-down at <c>/management/revenue-share/authors/{id}</c>.
/// Owner-only via <c>AuthGate Policy="Billing.Manage"</c>.
/// </summary>
[Route("/management/revenue-share/authors/{AuthorId:int}")]
public class AdminAuthorDrillDown : ComponentBase, IDisposable
{
    /// <summary>
    /// Scoped-CSS attribute added to every element built here. The same attribute text also appears
    /// literally inside the raw markup strings for the back-button icon and the pending badge, so
    /// changing this constant also means editing those strings.
    /// </summary>
    private const string CssScope = "b-5pdzcg3vwu";

    /// <summary>
    /// Starts true so the first render, which happens before any data arrives, shows the loading
    /// line instead of the not-found message.
    /// </summary>
    private bool _loading = true;
    private bool _loadFailed;
    /// <summary>
    /// Stays null until a load completes. After a load that did not fail, null means the API
    /// returned no author, and RenderPage shows the not-found text. A failed load leaves the
    /// previous value untouched.
    /// </summary>
    private AdminAuthorDrillDownDto? _dto;
    /// <summary>
    /// Belongs to the newest LoadAsync call. It is replaced on every load, and the old one is
    /// cancelled first so a late response from an earlier call is ignored.
    /// </summary>
    private CancellationTokenSource? _cts;

    /// <summary>
    /// Every user-visible string comes from this localizer by key. A missing key shows whatever the
    /// localizer returns for it.
    /// </summary>
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private ILogger<AdminAuthorDrillDown> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Filled from the route. The ":int" constraint means paths with a non-integer id never reach
    /// this component.
    /// </summary>
    [Parameter] public int AuthorId { get; set; }

    /// <summary>
    /// Written by hand against RenderTreeBuilder. Each sequence number must stay fixed for its
    /// source position so the diff can match frames between renders. Loops reuse the same numbers
    /// on each pass, and the two branches of an if use distinct numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["AdminAuthor_PageTitle"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        // The page body is handed to AuthGate as ChildContent together with the policy name and
        // the test id for the denied view, so AuthGate decides whether RenderPage output appears.
        // Data loading in OnParametersSetAsync does not depend on this gate.
        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Billing.Manage");
        builder.AddComponentParameter(7, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the header first, then exactly one content state. The precedence order is failure,
    /// then loading, then null dto, then the data sections. A failed retry therefore shows the
    /// error strip even if an earlier _dto is still held.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "reconciliation-admin os-page");
        builder.AddAttribute(11, "data-testid", "management-author-drilldown-page");
        builder.AddAttribute(12, CssScope);

        builder.OpenElement(13, "header");
        builder.AddAttribute(14, "class", "os-page__header");
        builder.AddAttribute(15, CssScope);

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "os-page__back-btn");
        builder.AddAttribute(18, "type", "button");
        // The back button goes to the fixed path "/admin" and does not go back through browser
        // history.
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(20, "aria-label", L["AdminAuthor_BackToManagement"].Value);
        builder.AddAttribute(21, CssScope);
        // Inline arrow icon added as raw markup, so the scope attribute is written into the string
        // by hand. It is aria-hidden because the button's aria-label carries the accessible name.
        builder.AddMarkupContent(22, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-5pdzcg3vwu><path d=\"M19 12H5M12 5l-7 7 7 7\" b-5pdzcg3vwu></path></svg>");
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "os-page__header-text");
        builder.AddAttribute(26, CssScope);

        builder.OpenElement(27, "h1");
        builder.AddAttribute(28, "class", "os-page__title");
        builder.AddAttribute(29, CssScope);
        // Uses the author's name once a dto with a non-empty name exists. Otherwise it falls back
        // to the localized title plus the id, for example the title followed by " · #42" when
        // AuthorId is 42. The header reads _dto directly, so while a reload is running it still
        // shows the previously loaded name.
        if (_dto != null && !string.IsNullOrEmpty(_dto.AuthorName))
        {
            builder.AddContent(30, _dto.AuthorName);
        }
        else
        {
            builder.AddContent(31, L["AdminAuthor_PageTitle"].Value);
            builder.AddMarkupContent(32, " · #");
            builder.AddContent(33, AuthorId);
        }
        builder.CloseElement();

        builder.OpenElement(35, "p");
        builder.AddAttribute(36, "class", "os-page__subtitle");
        builder.AddAttribute(37, CssScope);
        builder.AddContent(38, L["AdminAuthor_PageSubtitle"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "os-page__content");
        builder.AddAttribute(42, CssScope);

        if (_loadFailed)
        {
            builder.OpenElement(43, "section");
            builder.AddAttribute(44, "class", "os-page__section reconciliation-admin__error-strip");
            // aria-live lets screen readers announce the error strip when it replaces the loading
            // line.
            builder.AddAttribute(45, "aria-live", "polite");
            builder.AddAttribute(46, CssScope);

            builder.OpenElement(47, "h2");
            builder.AddAttribute(48, "class", "os-page__section-heading");
            builder.AddAttribute(49, CssScope);
            builder.AddContent(50, L["AdminAuthor_LoadFailed_Title"].Value);
            builder.CloseElement();

            builder.OpenElement(52, "p");
            builder.AddAttribute(53, CssScope);
            builder.AddContent(54, L["AdminAuthor_LoadFailed_Body"].Value);
            builder.CloseElement();

            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "class", "os-btn os-btn-outline");
            builder.AddAttribute(58, "type", "button");
            // Retry reruns the whole LoadAsync path: it cancels any pending load, sets the loading
            // state, and clears the failure flag before fetching again.
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddAttribute(60, CssScope);
            builder.AddContent(61, L["Admin_RetryButton"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else if (_loading)
        {
            builder.OpenElement(62, "p");
            builder.AddAttribute(63, "class", "reconciliation-admin__loading");
            builder.AddAttribute(64, CssScope);
            builder.AddContent(65, L["AdminAuthor_Loading"].Value);
            builder.CloseElement();
        }
        else if (_dto == null)
        {
            builder.OpenElement(66, "p");
            builder.AddAttribute(67, "class", "reconciliation-admin__empty");
            builder.AddAttribute(68, CssScope);
            // The localized not-found text is used as a composite format string, with AuthorId as
            // its only argument.
            builder.AddContent(69, string.Format(L["AdminAuthor_NotFound"].Value, AuthorId));
            builder.CloseElement();
        }
        else
        {
            // The sections render in a fixed order: KPI tiles, ledger, payouts, audit logs. Each
            // section is self-contained and closes its own elements.
            var dto = _dto;
            RenderKpiTiles(builder, dto);
            RenderLedger(builder, dto);
            RenderPayouts(builder, dto);
            RenderAuditLogs(builder, dto);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Four tiles, each with a data-testid: locked and estimated balances formatted from cents,
    /// plus the raw ledger and payout counts. The heading reuses the page-title key and has the id
    /// that aria-labelledby points to.
    /// </summary>
    private void RenderKpiTiles(RenderTreeBuilder builder, AdminAuthorDrillDownDto dto)
    {
        builder.OpenElement(70, "section");
        builder.AddAttribute(71, "class", "os-page__section reconciliation-admin__tiles");
        builder.AddAttribute(72, "aria-labelledby", "kpi-heading");
        builder.AddAttribute(73, CssScope);

        builder.OpenElement(74, "h2");
        builder.AddAttribute(75, "id", "kpi-heading");
        builder.AddAttribute(76, "class", "os-page__section-heading");
        builder.AddAttribute(77, CssScope);
        builder.AddContent(78, L["AdminAuthor_PageTitle"].Value);
        builder.CloseElement();

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "reconciliation-admin__tiles-grid");
        builder.AddAttribute(82, CssScope);

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "reconciliation-admin__tile");
        builder.AddAttribute(85, "data-testid", "kpi-locked-balance");
        builder.AddAttribute(86, CssScope);
        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "reconciliation-admin__tile-label");
        builder.AddAttribute(89, CssScope);
        builder.AddContent(90, L["AdminAuthor_KpiLockedBalance"].Value);
        builder.CloseElement();
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "reconciliation-admin__tile-value");
        builder.AddAttribute(94, CssScope);
        builder.AddContent(95, FormatEur(dto.LockedBalanceCents));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "reconciliation-admin__tile");
        builder.AddAttribute(99, "data-testid", "kpi-estimated-balance");
        builder.AddAttribute(100, CssScope);
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "reconciliation-admin__tile-label");
        builder.AddAttribute(103, CssScope);
        builder.AddContent(104, L["AdminAuthor_KpiEstimatedBalance"].Value);
        builder.CloseElement();
        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "reconciliation-admin__tile-value");
        builder.AddAttribute(108, CssScope);
        builder.AddContent(109, FormatEur(dto.EstimatedBalanceCents));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "reconciliation-admin__tile");
        builder.AddAttribute(113, "data-testid", "kpi-ledger-count");
        builder.AddAttribute(114, CssScope);
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "reconciliation-admin__tile-label");
        builder.AddAttribute(117, CssScope);
        builder.AddContent(118, L["AdminAuthor_KpiLedgerCount"].Value);
        builder.CloseElement();
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "reconciliation-admin__tile-value");
        builder.AddAttribute(122, CssScope);
        builder.AddContent(123, dto.LedgerEntryCount);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "reconciliation-admin__tile");
        builder.AddAttribute(127, "data-testid", "kpi-payout-count");
        builder.AddAttribute(128, CssScope);
        builder.OpenElement(129, "div");
        builder.AddAttribute(130, "class", "reconciliation-admin__tile-label");
        builder.AddAttribute(131, CssScope);
        builder.AddContent(132, L["AdminAuthor_KpiPayoutCount"].Value);
        builder.CloseElement();
        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "reconciliation-admin__tile-value");
        builder.AddAttribute(136, CssScope);
        builder.AddContent(137, dto.PayoutCount);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows a localized empty message when there are no ledger entries. Otherwise it renders one
    /// table row per entry, in the order the dto supplies.
    /// </summary>
    private void RenderLedger(RenderTreeBuilder builder, AdminAuthorDrillDownDto dto)
    {
        builder.OpenElement(138, "section");
        builder.AddAttribute(139, "class", "os-page__section");
        builder.AddAttribute(140, "aria-labelledby", "ledger-heading");
        builder.AddAttribute(141, CssScope);

        builder.OpenElement(142, "h2");
        builder.AddAttribute(143, "id", "ledger-heading");
        builder.AddAttribute(144, "class", "os-page__section-heading");
        builder.AddAttribute(145, CssScope);
        builder.AddContent(146, L["AdminAuthor_LedgerHeading"].Value);
        builder.CloseElement();

        // Count is read directly, so the ledger list on the dto must be non-null for this section
        // to render.
        if (dto.LedgerEntries.Count == 0)
        {
            builder.OpenElement(147, "p");
            builder.AddAttribute(148, "class", "reconciliation-admin__empty");
            builder.AddAttribute(149, CssScope);
            builder.AddContent(150, L["AdminAuthor_LedgerEmpty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(151, "table");
            builder.AddAttribute(152, "class", "reconciliation-admin__table");
            builder.AddAttribute(153, "data-testid", "admin-author-ledger-table");
            builder.AddAttribute(154, CssScope);

            builder.OpenElement(155, "thead");
            builder.AddAttribute(156, CssScope);
            builder.OpenElement(157, "tr");
            builder.AddAttribute(158, CssScope);
            builder.OpenElement(159, "th");
            builder.AddAttribute(160, CssScope);
            builder.AddContent(161, L["AdminAuthor_TableOccurred"].Value);
            builder.CloseElement();
            builder.OpenElement(163, "th");
            builder.AddAttribute(164, CssScope);
            builder.AddContent(165, L["AdminAuthor_TableType"].Value);
            builder.CloseElement();
            builder.OpenElement(167, "th");
            builder.AddAttribute(168, CssScope);
            builder.AddContent(169, L["AdminAuthor_TableAmount"].Value);
            builder.CloseElement();
            builder.OpenElement(171, "th");
            builder.AddAttribute(172, CssScope);
            builder.AddContent(173, L["AdminAuthor_TableLocked"].Value);
            builder.CloseElement();
            builder.OpenElement(175, "th");
            builder.AddAttribute(176, CssScope);
            builder.AddContent(177, L["AdminAuthor_TableReason"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(179, "tbody");
            builder.AddAttribute(180, CssScope);
            foreach (var entry in dto.LedgerEntries)
            {
                builder.OpenElement(181, "tr");
                builder.AddAttribute(182, "data-testid", "admin-author-ledger-row");
                // The entry type is exposed as a data attribute so tests and styles can select
                // rows by type without parsing the cell text.
                builder.AddAttribute(183, "data-entry-type", entry.Type);
                builder.AddAttribute(184, CssScope);

                builder.OpenElement(185, "td");
                builder.AddAttribute(186, CssScope);
                // Minute-precision stamp formatted from the stored value as-is. No time-zone
                // conversion is applied, despite the Utc in the name.
                builder.AddContent(187, entry.OccurredAtUtc.ToString("yyyy-MM-dd HH:mm"));
                builder.CloseElement();

                builder.OpenElement(189, "td");
                builder.AddAttribute(190, CssScope);
                builder.AddContent(191, entry.Type);
                builder.CloseElement();

                builder.OpenElement(193, "td");
                builder.AddAttribute(194, "class", "reconciliation-admin__numeric");
                builder.AddAttribute(195, CssScope);
                builder.AddContent(196, FormatEur(entry.AmountEurCents));
                builder.CloseElement();

                builder.OpenElement(198, "td");
                builder.AddAttribute(199, CssScope);
                // Entries that have a lock time get a locked badge showing the lock date. Entries
                // without one get a pending badge holding a dash, added as raw markup with the
                // scope attribute written in.
                if (entry.LockedAtUtc is DateTime lockedAt)
                {
                    builder.OpenElement(200, "span");
                    builder.AddAttribute(201, "class", "reconciliation-admin__badge reconciliation-admin__badge--locked");
                    builder.AddAttribute(202, CssScope);
                    builder.AddContent(203, lockedAt.ToString("yyyy-MM-dd"));
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(204, "<span class=\"reconciliation-admin__badge reconciliation-admin__badge--pending\" b-5pdzcg3vwu>—</span>");
                }
                builder.CloseElement();

                builder.OpenElement(206, "td");
                builder.AddAttribute(207, "class", "reconciliation-admin__failure-reason");
                // The full reason goes into the title tooltip while the cell shows at most 80
                // characters plus an ellipsis.
                builder.AddAttribute(208, "title", entry.Reason);
                builder.AddAttribute(209, CssScope);
                builder.AddContent(210, Truncate(entry.Reason, 80));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Same layout as the ledger: a localized empty message or a table. Each row shows batch date,
    /// amount, status badge, transfer id and failure reason.
    /// </summary>
    private void RenderPayouts(RenderTreeBuilder builder, AdminAuthorDrillDownDto dto)
    {
        builder.OpenElement(211, "section");
        builder.AddAttribute(212, "class", "os-page__section");
        builder.AddAttribute(213, "aria-labelledby", "payouts-heading");
        builder.AddAttribute(214, CssScope);

        builder.OpenElement(215, "h2");
        builder.AddAttribute(216, "id", "payouts-heading");
        builder.AddAttribute(217, "class", "os-page__section-heading");
        builder.AddAttribute(218, CssScope);
        builder.AddContent(219, L["AdminAuthor_PayoutsHeading"].Value);
        builder.CloseElement();

        // Count is read directly, so the payouts list must be non-null for this section to render.
        if (dto.Payouts.Count == 0)
        {
            builder.OpenElement(220, "p");
            builder.AddAttribute(221, "class", "reconciliation-admin__empty");
            builder.AddAttribute(222, CssScope);
            builder.AddContent(223, L["AdminAuthor_PayoutsEmpty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(224, "table");
            builder.AddAttribute(225, "class", "reconciliation-admin__table");
            builder.AddAttribute(226, "data-testid", "admin-author-payouts-table");
            builder.AddAttribute(227, CssScope);

            builder.OpenElement(228, "thead");
            builder.AddAttribute(229, CssScope);
            builder.OpenElement(230, "tr");
            builder.AddAttribute(231, CssScope);
            builder.OpenElement(232, "th");
            builder.AddAttribute(233, CssScope);
            builder.AddContent(234, L["Payouts_TableBatchDate"].Value);
            builder.CloseElement();
            builder.OpenElement(236, "th");
            builder.AddAttribute(237, CssScope);
            builder.AddContent(238, L["Payouts_TableAmount"].Value);
            builder.CloseElement();
            builder.OpenElement(240, "th");
            builder.AddAttribute(241, CssScope);
            builder.AddContent(242, L["Payouts_TableStatus"].Value);
            builder.CloseElement();
            builder.OpenElement(244, "th");
            builder.AddAttribute(245, CssScope);
            builder.AddContent(246, L["Payouts_TableTransfer"].Value);
            builder.CloseElement();
            builder.OpenElement(248, "th");
            builder.AddAttribute(249, CssScope);
            builder.AddContent(250, L["Payouts_TableReason"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(252, "tbody");
            builder.AddAttribute(253, CssScope);
            foreach (var payout in dto.Payouts)
            {
                builder.OpenElement(254, "tr");
                builder.AddAttribute(255, "data-testid", "admin-author-payout-row");
                // The raw status string is exposed as a data attribute for row selection and is
                // also shown as the badge text.
                builder.AddAttribute(256, "data-payout-status", payout.Status);
                builder.AddAttribute(257, CssScope);

                builder.OpenElement(258, "td");
                builder.AddAttribute(259, CssScope);
                builder.AddContent(260, payout.BatchDate.ToString("yyyy-MM-dd"));
                builder.CloseElement();

                builder.OpenElement(262, "td");
                builder.AddAttribute(263, "class", "reconciliation-admin__numeric");
                builder.AddAttribute(264, CssScope);
                builder.AddContent(265, FormatEur(payout.AmountEurCents));
                builder.CloseElement();

                builder.OpenElement(267, "td");
                builder.AddAttribute(268, CssScope);
                builder.OpenElement(269, "span");
                // StatusBadgeClass adds the locked modifier for "Settled" and "Dispatched". Every
                // other status, unknown ones included, gets the pending modifier.
                builder.AddAttribute(270, "class", "reconciliation-admin__badge " + StatusBadgeClass(payout.Status));
                builder.AddAttribute(271, CssScope);
                builder.AddContent(272, payout.Status);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(274, "td");
                builder.AddAttribute(275, "class", "reconciliation-admin__batch-id");
                // A null transfer id becomes an empty tooltip. A null or empty id shows a dash in
                // the cell.
                builder.AddAttribute(276, "title", payout.StripeTransferId ?? "");
                builder.AddAttribute(277, CssScope);
                builder.AddContent(278, string.IsNullOrEmpty(payout.StripeTransferId) ? "—" : payout.StripeTransferId);
                builder.CloseElement();

                builder.OpenElement(280, "td");
                builder.AddAttribute(281, "class", "reconciliation-admin__failure-reason");
                builder.AddAttribute(282, "title", payout.FailureReason ?? "");
                builder.AddAttribute(283, CssScope);
                // Failure reasons are cut at 60 characters here, shorter than the 80 used for
                // ledger and audit reasons. Null or empty reasons render as an empty cell without
                // calling Truncate.
                builder.AddContent(284, string.IsNullOrEmpty(payout.FailureReason) ? "" : Truncate(payout.FailureReason, 60));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shows a localized empty message or a table of audit entries with time, type, actor and a
    /// truncated reason.
    /// </summary>
    private void RenderAuditLogs(RenderTreeBuilder builder, AdminAuthorDrillDownDto dto)
    {
        builder.OpenElement(285, "section");
        builder.AddAttribute(286, "class", "os-page__section");
        builder.AddAttribute(287, "aria-labelledby", "audit-heading");
        builder.AddAttribute(288, CssScope);

        builder.OpenElement(289, "h2");
        builder.AddAttribute(290, "id", "audit-heading");
        builder.AddAttribute(291, "class", "os-page__section-heading");
        builder.AddAttribute(292, CssScope);
        builder.AddContent(293, L["AdminAuthor_AuditHeading"].Value);
        builder.CloseElement();

        // Count is read directly, so the audit list must be non-null for this section to render.
        if (dto.AuditLogs.Count == 0)
        {
            builder.OpenElement(294, "p");
            builder.AddAttribute(295, "class", "reconciliation-admin__empty");
            builder.AddAttribute(296, CssScope);
            builder.AddContent(297, L["AdminAuthor_AuditEmpty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(298, "table");
            builder.AddAttribute(299, "class", "reconciliation-admin__table");
            builder.AddAttribute(300, "data-testid", "admin-author-audit-table");
            builder.AddAttribute(301, CssScope);

            builder.OpenElement(302, "thead");
            builder.AddAttribute(303, CssScope);
            builder.OpenElement(304, "tr");
            builder.AddAttribute(305, CssScope);
            builder.OpenElement(306, "th");
            builder.AddAttribute(307, CssScope);
            builder.AddContent(308, L["AuditLog_TableOccurredAt"].Value);
            builder.CloseElement();
            builder.OpenElement(310, "th");
            builder.AddAttribute(311, CssScope);
            builder.AddContent(312, L["AuditLog_TableType"].Value);
            builder.CloseElement();
            builder.OpenElement(314, "th");
            builder.AddAttribute(315, CssScope);
            builder.AddContent(316, L["AuditLog_TableActor"].Value);
            builder.CloseElement();
            builder.OpenElement(318, "th");
            builder.AddAttribute(319, CssScope);
            builder.AddContent(320, L["AuditLog_TableReason"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(322, "tbody");
            builder.AddAttribute(323, CssScope);
            foreach (var log in dto.AuditLogs)
            {
                builder.OpenElement(324, "tr");
                builder.AddAttribute(325, "data-testid", "admin-author-audit-row");
                builder.AddAttribute(326, "data-audit-type", log.Type);
                builder.AddAttribute(327, CssScope);

                builder.OpenElement(328, "td");
                builder.AddAttribute(329, CssScope);
                builder.AddContent(330, log.OccurredAtUtc.ToString("yyyy-MM-dd HH:mm"));
                builder.CloseElement();

                builder.OpenElement(332, "td");
                builder.AddAttribute(333, CssScope);
                builder.AddContent(334, log.Type);
                builder.CloseElement();

                builder.OpenElement(336, "td");
                builder.AddAttribute(337, "class", "reconciliation-admin__batch-id");
                // ActorId goes into both the tooltip and the cell so a long value clipped by the
                // batch-id cell class can still be read on hover.
                builder.AddAttribute(338, "title", log.ActorId);
                builder.AddAttribute(339, CssScope);
                builder.AddContent(340, log.ActorId);
                builder.CloseElement();

                builder.OpenElement(342, "td");
                builder.AddAttribute(343, "class", "reconciliation-admin__failure-reason");
                builder.AddAttribute(344, "title", log.Reason);
                builder.AddAttribute(345, CssScope);
                // Reason is passed to Truncate without a null check, so each audit reason is
                // expected to be a string.
                builder.AddContent(346, Truncate(log.Reason, 80));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Blazor calls this on first render and again whenever parameters change. Navigating from one
    /// author id to another reuses the component and reloads through this method.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var canManage = AuthState.IsLoggedIn;
        _ = canManage;

        // Cancels any load still running before starting a new one. For example, if AuthorId
        // changes from 5 to 6 while 5 is loading, the load for 5 sees its token cancelled and
        // leaves the fields alone.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        _loading = true;
        _loadFailed = false;
        // Renders the loading state right away, before the await, so the error strip or the
        // previous data is replaced by the loading line as soon as a load begins.
        StateHasChanged();

        try
        {
            // The returned dto, possibly null, replaces the previous one only when the call
            // completes without throwing.
            _dto = await Api.GetAdminAuthorDrillDownAsync(AuthorId, ct);
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            // Structured log with AuthorId as a named property. The flag set next makes RenderPage
            // show the error strip.
            Logger.LogError(ex, "Admin author drill-down load failed for {AuthorId}.", AuthorId);
            _loadFailed = true;
        }
        finally
        {
            // Only the load whose token is still live clears _loading and re-renders. Without this
            // check, a cancelled load could clear the spinner of a newer load that is still
            // running.
            if (!ct.IsCancellationRequested)
            {
                _loading = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Bound to the retry button. It runs the same path as a parameter change.
    /// </summary>
    private Task ReloadAsync() => LoadAsync();

    /// <summary>
    /// Maps a <c>PayoutBatch.Status</c> string to the badge CSS modifier.
    /// </summary>
    private static string StatusBadgeClass(string status) => status switch
    {
        "Settled" => "reconciliation-admin__badge--locked",
        "Dispatched" => "reconciliation-admin__badge--locked",
        "Failed" => "reconciliation-admin__badge--pending",
        "Pending" => "reconciliation-admin__badge--pending",
        _ => "reconciliation-admin__badge--pending",
    };

    /// <summary>
    /// Returns the text unchanged when it is at most maxLength characters. Otherwise it keeps the
    /// first maxLength characters and adds one ellipsis character. For example, a 100-character
    /// reason with maxLength 80 becomes 81 characters. A null text would throw on Length.
    /// </summary>
    private static string Truncate(string text, int maxLength) =>
        text.Length > maxLength ? text.Substring(0, maxLength) + "…" : text;

    /// <summary>
    /// Converts cents to a decimal, formats it as en-US currency and swaps the dollar sign for a
    /// euro sign. For example, 123456 cents becomes 1234.56, then "$1,234.56", then "€1,234.56".
    /// Because the culture is fixed, the output does not follow the user's locale.
    /// </summary>
    private static string FormatEur(long cents)
    {
        var amount = (decimal)cents / 100m;
        return amount.ToString("C", System.Globalization.CultureInfo.GetCultureInfo("en-US")).Replace("$", "€");
    }

    /// <summary>
    /// Cancels any in-flight load so its continuation skips StateHasChanged after the component is
    /// gone, then disposes the token source.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
