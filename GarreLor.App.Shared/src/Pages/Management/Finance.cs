/*
 * Renders a finance management page as a hand-built render tree and keeps all of its editable
 * state in memory on this component. BuildRenderTree hands BuildPage to an AuthGate. BuildPage
 * then picks the error, loading or content branch from _loadFailed and _overview, and each Build*
 * section is assembled from small helpers that open one sequence region per element. After the
 * first render, OnAfterRenderAsync fetches the overview, then the manual costs and subscriptions
 * for managers, then the invoices, each into its own list with its own failure flag. Edits are
 * written straight onto row-model objects, and the save, remove, discard and delete handlers send
 * those objects through Api and write a per-row status back.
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
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Authorization;
using GarreLor.Shared.DTOs.Finance;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Management &gt; Finance: P&amp;L overview (revenue, cost, contribution), month trend, cost
/// breakdowns, settlement pipeline and the supplier invoice registry. The page is gated by the
/// <c>Finance.View</c> policy; invoice proposals, manual cost entries, subscriptions, invoice editing
/// and the data-quality panel additionally require <c>Billing.Manage</c>. Data is loaded after the
/// first render.
/// </summary>
[Route("/management/finance")]
public class Finance : ComponentBase
{
    /// <summary>Scoped-CSS attribute that ties the markup to the page's isolated stylesheet.</summary>
    private const string CssScope = "b-unz242mhwc";

    /// <summary>
    /// Inline markup for the back button's arrow icon. It carries the same scope attribute as
    /// CssScope because AddMarkupContent bypasses OpenTag, which is what normally adds that
    /// attribute, and the isolated stylesheet only matches elements that carry it.
    /// </summary>
    private const string BackArrowSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-unz242mhwc><path d=\"M19 12H5M12 5l-7 7 7 7\" b-unz242mhwc></path></svg>";

    /// <summary>
    /// Default lower bound of the overview range. _overviewFrom starts from it and changes only
    /// when the user picks another month.
    /// </summary>
    private static readonly DateOnly PlatformStartMonth = new(2024, 7, 1);

    /// <summary>
    /// Null both before the first load completes and after a failed load, so _loadFailed is what
    /// lets BuildPage tell the loading state from the failure state.
    /// </summary>
    private FinanceOverviewDto? _overview;
    private bool _loadFailed;
    /// <summary>
    /// Set as soon as the first-render load begins. Together with the firstRender check, it keeps
    /// the load sequence in OnAfterRenderAsync from running more than once.
    /// </summary>
    private bool _initialLoadDone;
    private DateOnly _overviewFrom = PlatformStartMonth;
    /// <summary>
    /// Set when the component instance is created, so a page left open across a month boundary
    /// keeps the older end month until the user changes it.
    /// </summary>
    private DateOnly _overviewTo = CurrentMonth();

    // Manual cost entries. _costsLoadFailed is tracked separately from "the list is empty": a failed
    // reload keeps the user's unsaved rows in place so they can retry.
    private readonly List<ManualCostRowModel> _costRows = [];
    /// <summary>
    /// BuildManualCosts reads this only together with an empty list. The error text replaces the
    /// table only when no rows, saved or unsaved, are left to show.
    /// </summary>
    private bool _costsLoadFailed;

    // Cost subscriptions: recurring monthly expenses with their own start month and optional end month,
    // distinct from the one-time manual entries above.
    private readonly List<SubscriptionRowModel> _subscriptionRows = [];
    /// <summary>
    /// Unlike the manual costs, a failed load leaves this list empty, because
    /// LoadSubscriptionsAsync clears the rows before it looks at the result, so unsaved rows are
    /// gone too.
    /// </summary>
    private bool _subscriptionsLoadFailed;

    // Supplier invoice registry.
    private readonly List<InvoiceRowModel> _invoiceRows = [];
    /// <summary>
    /// When true, BuildInvoices shows the error message in place of the table, however many rows
    /// the list currently holds.
    /// </summary>
    private bool _invoicesLoadFailed;

    // Invoice proposal form: asks the server to draft a supplier invoice for a month range. Its status
    // message is separate from the per-row Status_Message so a failed proposal does not overwrite a
    // row-level result.
    private DateOnly _proposalFrom = new(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
    /// <summary>
    /// Both proposal bounds start at the current UTC month, so a proposal created without touching
    /// the form covers that single month.
    /// </summary>
    private DateOnly _proposalTo = new(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
    /// <summary>
    /// Sent exactly as typed, including an empty string. The success message shows the invoice
    /// number returned by the server, not this field.
    /// </summary>
    private string _proposalNumber = string.Empty;
    /// <summary>
    /// A percentage, not a fraction: 19 means nineteen percent. The input binds it with the
    /// invariant culture, so a decimal point is read the same way in every UI language.
    /// </summary>
    private decimal _proposalVatPercent = 19m;
    /// <summary>
    /// True while a proposal request is outstanding. It disables the create button and switches the
    /// button's caption to the in-progress text.
    /// </summary>
    private bool _proposalBusy;
    /// <summary>
    /// Null hides the status span. CreateProposalAsync clears it before each request, so an old
    /// result is not shown while the next one runs.
    /// </summary>
    private string? _proposalStatus;

    // PDF report export. _reportBusy guards against double-click re-entrancy.
    private bool _reportBusy;
    /// <summary>
    /// Also null after a successful download, so the span only ever shows the failure text.
    /// </summary>
    private string? _reportStatus;

    /// <summary>The invoice status values offered in the status selector.</summary>
    private static readonly string[] InvoiceStatuses = ["Draft", "Open", "PartiallyPaid", "Paid", "Cancelled"];

    /// <summary>
    /// A second, stricter permission on top of the Finance.View gate: the user must be logged in
    /// and hold a role that PolicyRoleMap accepts for Billing.Manage. A missing current user passes
    /// null roles. The property is read during rendering, so the manager-only sections follow
    /// whatever auth state is current at each render.
    /// </summary>
    private bool CanManageFinance => AuthState.IsLoggedIn
        && PolicyRoleMap.IsAuthorized("Billing.Manage", AuthState.CurrentUser?.Roles);

    /// <summary>
    /// Supplier invoice fields are read-only for users without <see cref="CanManageFinance"/>: they see
    /// the invoice registry but no edit/save controls.
    /// </summary>
    private bool InvoicesReadOnly => !CanManageFinance;

    /// <summary>
    /// Sums every month in the loaded range and gives 0 when no overview is loaded. Gross cost is
    /// the figure before discounts and is shown beside the allocated net cost.
    /// </summary>
    private long TotalCostGrossEurCents
        => _overview?.Months.Sum(m => m.CostGrossEurCents) ?? 0;

    /// <summary>
    /// Allocated net cost is the figure that contribution is measured against; gross cost plays no
    /// part in it.
    /// </summary>
    private long TotalCostAllocatedEurCents
        => _overview?.Months.Sum(m => m.CostAllocatedNetEurCents) ?? 0;

    /// <summary>
    /// Net revenue summed over the loaded months, or 0 before the overview arrives.
    /// </summary>
    private long TotalRevenueEurCents
        => _overview?.Months.Sum(m => m.RevenueNetEurCents) ?? 0;

    /// <summary>
    /// Sum of the per-month discount field, shown as the credits KPI.
    /// </summary>
    private long TotalCreditsSavedEurCents
        => _overview?.Months.Sum(m => m.CostDiscountEurCents) ?? 0;

    /// <summary>
    /// For example, 150000 cents of revenue against 200000 cents of allocated cost gives -50000,
    /// which BuildOverview renders as -500,00 € with the negative style.
    /// </summary>
    private long ContributionEurCents => TotalRevenueEurCents - TotalCostAllocatedEurCents;

    /// <summary>
    /// The months whose cost is a historical run-rate estimate rather than measured spend.
    /// </summary>
    private List<string> EstimatedMonthLabels
        => _overview?.Months
            .Where(m => m.HasEstimatedCost)
            .Select(m => FormatMonth(m.Month))
            .ToList()
        ?? [];

    /// <summary>
    /// Builds a four-series bar chart over the loaded months. Each month's allocated cost goes into
    /// exactly one of the two cost series and the other series gets 0, so the same money never
    /// appears twice. For example, an estimated month with 12345 cents charts as 0 measured and
    /// 123.45 estimated. Estimated months also get a star appended to their label. Values are
    /// divided by 100 to chart euros. The null-forgiving access holds because BuildTrend only runs
    /// once _overview is loaded.
    /// </summary>
    private AnalyticsChartConfig TrendConfig => new(
        AnalyticsChartType.Bar,
        _overview!.Months.Select(m => FormatMonth(m.Month)
            + (m.HasEstimatedCost ? " ✱" : string.Empty)).ToList(),
        [
            new AnalyticsSeries(
                L["Trend_Series_CostMeasured"].Value,
                _overview!.Months.Select(m => m.HasEstimatedCost ? 0d : m.CostAllocatedNetEurCents / 100d).ToList()),
            new AnalyticsSeries(
                L["Trend_Series_CostEstimated"].Value,
                _overview!.Months.Select(m => m.HasEstimatedCost ? m.CostAllocatedNetEurCents / 100d : 0d).ToList()),
            new AnalyticsSeries(
                L["Trend_Series_CostGross"].Value,
                _overview!.Months.Select(m => m.CostGrossEurCents / 100d).ToList()),
            new AnalyticsSeries(
                L["Trend_Series_Revenue"].Value,
                _overview!.Months.Select(m => m.RevenueNetEurCents / 100d).ToList()),
        ]);

    /// <summary>
    /// Donut chart of allocated net cost per source, in euros, with one slice per list entry.
    /// BreakdownCard only builds it when that list has entries.
    /// </summary>
    private AnalyticsChartConfig BySourceConfig => new(
        AnalyticsChartType.Donut,
        _overview!.BySource.Select(s => s.Label).ToList(),
        [new AnalyticsSeries(
            L["Breakdown_BySource_Title"].Value,
            _overview!.BySource.Select(s => s.AllocatedNetEurCents / 100d).ToList())]);

    /// <summary>
    /// The same donut construction as the per-source chart, but over the per-service breakdown
    /// list.
    /// </summary>
    private AnalyticsChartConfig ByAzureServiceConfig => new(
        AnalyticsChartType.Donut,
        _overview!.ByAzureService.Select(s => s.Label).ToList(),
        [new AnalyticsSeries(
            L["Breakdown_ByAzureService_Title"].Value,
            _overview!.ByAzureService.Select(s => s.AllocatedNetEurCents / 100d).ToList())]);

    /// <summary>
    /// The framework assigns every injected service before the first render, so the page uses them
    /// without null checks.
    /// </summary>
    [Inject] public IGarreLorApiClient Api { get; set; } = null!;
    [Inject] public IStringLocalizer<FinanceResource> L { get; set; } = null!;
    [Inject] public IAuthState AuthState { get; set; } = null!;
    [Inject] public NavigationManager Navigation { get; set; } = null!;
    [Inject] public IJSRuntime JS { get; set; } = null!;
    [Inject] public ILogger<Finance> Logger { get; set; } = null!;

    /// <summary>
    /// Sequence numbers 0 to 7 are fixed per call site so the renderer can diff one frame against
    /// the next. The page body is passed as BuildPage to AuthGate, together with the Finance.View
    /// policy name and a test id for the denied state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageStylesheets>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.Staff);
        builder.CloseComponent();

        builder.OpenComponent<PageTitle>(2);
        // The browser title is the localized page title followed by a fixed suffix added as
        // markup.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(0, L["Page_Title"].Value);
            title.AddMarkupContent(1, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Finance.View");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Three mutually exclusive states: a failed overview load shows an alert, a missing overview
    /// shows the loading text, and otherwise every section renders. The failure check must come
    /// first, because _overview is also null after a failure. Manual costs, subscriptions and data
    /// quality render only for users who can manage finance; invoices are always listed, read-only
    /// for everyone else.
    /// </summary>
    private void BuildPage(RenderTreeBuilder builder)
    {
        OpenTag(builder, 0, "div", ("class", "finance-page os-page"), ("data-testid", "finance-page"));
        BuildHeader(builder, 1);

        OpenTag(builder, 2, "div", ("class", "os-page__content"));
        if (_loadFailed)
        {
            TextTag(builder, 3, "p", L["LoadFailed"],
                ("class", "finance-page__status finance-page__status--error"), ("role", "alert"), ("data-testid", "finance-load-failed"));
        }
        else if (_overview is null)
        {
            TextTag(builder, 4, "p", L["Loading"], ("class", "finance-page__status"), ("role", "status"));
        }
        else
        {
            BuildOverview(builder, 5);
            BuildTrend(builder, 6);
            BuildBreakdowns(builder, 7);
            BuildSettlement(builder, 8);
            if (CanManageFinance)
            {
                BuildManualCosts(builder, 9);
                BuildSubscriptions(builder, 10);
            }

            BuildInvoices(builder, 11);
            if (CanManageFinance)
            {
                BuildDataQuality(builder, 12);
            }
        }

        // The first close ends the content div and the second ends the outer page div, in reverse
        // order of opening.
        CloseTag(builder);
        CloseTag(builder);
    }

    private void BuildHeader(RenderTreeBuilder builder, int sequence)
    {
        OpenTag(builder, sequence, "header", ("class", "os-page__header"));

        // The back button navigates to the admin page. Its only content is the icon markup, so its
        // accessible name comes from the aria-label.
        OpenTag(builder, 0, "button",
            ("class", "os-page__back-btn"),
            ("type", "button"),
            ("onclick", EventCallback.Factory.Create(this, () => Navigation.NavigateTo("/admin"))),
            ("aria-label", L["BackToAdmin"].Value),
            ("data-testid", "finance-back-to-admin"));
        builder.AddMarkupContent(0, BackArrowSvg);
        CloseTag(builder);

        OpenTag(builder, 1, "div", ("class", "os-page__header-text"));
        TextTag(builder, 0, "h1", L["Page_Heading"], ("class", "os-page__title"));
        TextTag(builder, 1, "p", L["Page_Subtitle"], ("class", "os-page__subtitle"));
        CloseTag(builder);

        CloseTag(builder);
    }

    /// <summary>
    /// Top section holding the range pickers, the report download and the KPI grid. Each month
    /// input triggers a reload through OnOverviewFromChangedAsync or OnOverviewToChangedAsync. The
    /// report always uses the range that is currently set.
    /// </summary>
    private void BuildOverview(RenderTreeBuilder builder, int sequence)
    {
        OpenTag(builder, sequence, "section", ("class", "finance-page__section"), ("aria-label", L["Page_Heading"].Value));

        OpenTag(builder, 0, "div", ("class", "finance-page__proposal-form"), ("aria-label", L["Overview_Range_Label"].Value));

        OpenField(builder, 0, L["Overview_From"]);
        ChangeInput(builder, 2, "month", "finance-overview-from", _overviewFrom.ToString("yyyy-MM"), OnChange(OnOverviewFromChangedAsync));
        CloseTag(builder);

        OpenField(builder, 1, L["Overview_To"]);
        ChangeInput(builder, 2, "month", "finance-overview-to", _overviewTo.ToString("yyyy-MM"), OnChange(OnOverviewToChangedAsync));
        CloseTag(builder);

        OpenTag(builder, 2, "div", ("class", "finance-page__field finance-page__field--action"));
        // The download button is disabled while a report is being generated, and its caption
        // switches with _reportBusy.
        ButtonTag(builder, 0, "os-btn os-btn--primary", _reportBusy,
            EventCallback.Factory.Create(this, DownloadReportAsync),
            "finance-report-download",
            _reportBusy ? L["Report_Generating"] : L["Report_Download"]);
        if (!string.IsNullOrEmpty(_reportStatus))
        {
            TextTag(builder, 1, "span", _reportStatus,
                ("class", "finance-page__save-status"), ("role", "status"), ("data-testid", "finance-report-status"));
        }

        CloseTag(builder);
        CloseTag(builder);

        OpenTag(builder, 1, "div", ("class", "finance-page__kpis"));
        Kpi(builder, 0, "finance-kpi-cost-gross", L["Kpi_CostGross_Label"], TotalCostGrossEurCents);
        Kpi(builder, 1, "finance-kpi-cost", L["Kpi_Cost_Label"], TotalCostAllocatedEurCents);
        Kpi(builder, 2, "finance-kpi-revenue", L["Kpi_Revenue_Label"], TotalRevenueEurCents);
        // The negative modifier class is appended only below zero. At zero or above the
        // concatenation adds null, which leaves just the base class.
        Kpi(builder, 3, "finance-kpi-contribution", L["Kpi_Contribution_Label"], ContributionEurCents,
            "finance-page__kpi-value " + (ContributionEurCents < 0 ? "finance-page__kpi-value--negative" : null));
        Kpi(builder, 4, "finance-kpi-credits", L["Kpi_Credits_Label"], TotalCreditsSavedEurCents);
        // The open amount comes from the settlement summary, not from the monthly sums used by the
        // other KPIs.
        Kpi(builder, 5, "finance-kpi-open", L["Kpi_Open_Label"], _overview!.Settlement.OpenEurCents);
        CloseTag(builder);

        CloseTag(builder);
    }

    /// <summary>
    /// Three outcomes. No months shows the empty text. Months with estimates get a note listing
    /// their labels. Otherwise a neutral note is shown under the same test id.
    /// </summary>
    private void BuildTrend(RenderTreeBuilder builder, int sequence)
    {
        OpenTag(builder, sequence, "section", ("class", "finance-page__section os-card"), ("aria-labelledby", "finance-trend-heading"));
        TextTag(builder, 0, "h2", L["Trend_Title"], ("id", "finance-trend-heading"));
        TextTag(builder, 1, "p", L["Trend_Lede"], ("class", "finance-page__lede"));

        if (_overview!.Months.Count > 0)
        {
            Chart(builder, 2, "finance-trend-chart", "finance-trend", TrendConfig);
            if (EstimatedMonthLabels.Count > 0)
            {
                // The estimated month labels are joined with commas and passed as the format
                // argument of the localized note.
                TextTag(builder, 3, "p", L["Trend_EstimatedNote", string.Join(", ", EstimatedMonthLabels)],
                    ("class", "finance-page__estimated-note finance-page__estimated-note--marked"),
                    ("data-testid", "finance-trend-estimated-note"));
            }
            else
            {
                TextTag(builder, 4, "p", L["Trend_EstimatedNote_Empty"],
                    ("class", "finance-page__estimated-note"),
                    ("data-testid", "finance-trend-estimated-note"));
            }
        }
        else
        {
            TextTag(builder, 5, "p", L["Trend_Empty"],
                ("class", "finance-page__status"), ("role", "status"), ("data-testid", "finance-trend-empty"));
        }

        CloseTag(builder);
    }

    /// <summary>
    /// Both cards receive their chart config as a function, so the config is only built when the
    /// card has data to show.
    /// </summary>
    private void BuildBreakdowns(RenderTreeBuilder builder, int sequence)
    {
        OpenTag(builder, sequence, "section", ("class", "finance-page__section"), ("aria-label", L["Breakdown_BySource_Title"].Value));
        OpenTag(builder, 0, "div", ("class", "finance-page__breakdown-grid"));
        BreakdownCard(builder, 0, L["Breakdown_BySource_Title"], _overview!.BySource.Count > 0,
            "finance-source-chart", "finance-source", () => BySourceConfig, "finance-source-empty");
        BreakdownCard(builder, 1, L["Breakdown_ByAzureService_Title"], _overview!.ByAzureService.Count > 0,
            "finance-azure-chart", "finance-azure-service", () => ByAzureServiceConfig, "finance-azure-empty");
        CloseTag(builder);
        CloseTag(builder);
    }

    /// <summary>
    /// Shows the four settlement amounts as an ordered list and, for managers only, the invoice
    /// proposal form below it.
    /// </summary>
    private void BuildSettlement(RenderTreeBuilder builder, int sequence)
    {
        var settlement = _overview!.Settlement;

        OpenTag(builder, sequence, "section", ("class", "finance-page__section os-card"), ("aria-labelledby", "finance-settlement-heading"));
        TextTag(builder, 0, "h2", L["Settlement_Title"], ("id", "finance-settlement-heading"));
        TextTag(builder, 1, "p", L["Settlement_Lede"], ("class", "finance-page__lede"));

        OpenTag(builder, 2, "ol", ("class", "finance-page__settlement-pipeline"));
        SettlementStep(builder, 0, L["Settlement_Advanced"], settlement.AdvancedEurCents);
        SettlementStep(builder, 1, L["Settlement_Invoiced"], settlement.InvoicedEurCents);
        SettlementStep(builder, 2, L["Settlement_Paid"], settlement.PaidEurCents);
        SettlementStep(builder, 3, L["Settlement_Open"], settlement.OpenEurCents);
        CloseTag(builder);

        if (CanManageFinance)
        {
            TextTag(builder, 3, "h3", L["Settlement_Proposal_Title"], ("class", "finance-page__subhead"));
            TextTag(builder, 4, "p", L["Settlement_Proposal_Lede"], ("class", "finance-page__lede"));

            OpenTag(builder, 5, "div", ("class", "finance-page__proposal-form"));

            OpenField(builder, 0, L["Settlement_Proposal_From"]);
            // ParseMonth gets the current value as its fallback, so an empty or unparsable input
            // leaves the bound month unchanged.
            ChangeInput(builder, 2, "month", "finance-proposal-from", _proposalFrom.ToString("yyyy-MM"),
                OnChange(e => _proposalFrom = ParseMonth(e.Value?.ToString(), _proposalFrom)));
            CloseTag(builder);

            OpenField(builder, 1, L["Settlement_Proposal_To"]);
            ChangeInput(builder, 2, "month", "finance-proposal-to", _proposalTo.ToString("yyyy-MM"),
                OnChange(e => _proposalTo = ParseMonth(e.Value?.ToString(), _proposalTo)));
            CloseTag(builder);

            OpenField(builder, 2, L["Settlement_Proposal_Number"]);
            // Two-way bound text input. The culture is null because binding a string needs no
            // number or date formatting.
            BoundInput(builder, 2, "text", "finance-proposal-number", _proposalNumber, v => _proposalNumber = v, null);
            CloseTag(builder);

            OpenField(builder, 3, L["Settlement_Proposal_Vat"]);
            // step 0.01 lets the browser accept rates with two decimal places, and min 0 keeps its
            // picker from going below zero. These limits exist only in the browser; nothing in
            // this handler enforces them.
            BoundInput(builder, 2, "number", "finance-proposal-vat", _proposalVatPercent, v => _proposalVatPercent = v,
                CultureInfo.InvariantCulture, step: "0.01", min: "0");
            CloseTag(builder);

            OpenTag(builder, 4, "div", ("class", "finance-page__action-row"));
            // The create button runs CreateProposalAsync and stays disabled while a request is
            // outstanding.
            ButtonTag(builder, 0, "os-btn os-btn--primary", _proposalBusy,
                EventCallback.Factory.Create(this, CreateProposalAsync),
                "finance-proposal-create",
                _proposalBusy ? L["Settlement_Proposal_Creating"] : L["Settlement_Proposal_Create"]);
            if (!string.IsNullOrEmpty(_proposalStatus))
            {
                TextTag(builder, 1, "span", _proposalStatus,
                    ("class", "finance-page__save-status"), ("role", "status"), ("data-testid", "finance-proposal-status"));
            }

            CloseTag(builder);

            CloseTag(builder);
        }

        CloseTag(builder);
    }

    /// <summary>
    /// The table area has three states. The error shows only when loading failed and no rows
    /// remain, the empty text shows when no rows exist, and otherwise the table is rendered. The
    /// add-row button is always present, so entries can be started even after a failed load.
    /// </summary>
    private void BuildManualCosts(RenderTreeBuilder builder, int sequence)
    {
        OpenTag(builder, sequence, "section", ("class", "finance-page__section os-card"), ("aria-labelledby", "finance-costs-heading"));
        TextTag(builder, 0, "h2", L["Costs_Title"], ("id", "finance-costs-heading"));
        TextTag(builder, 1, "p", L["Costs_Lede"], ("class", "finance-page__lede"));

        OpenTag(builder, 2, "div", ("class", "finance-page__table-scroll"), ("data-testid", "finance-costs-table"));
        if (_costsLoadFailed && _costRows.Count == 0)
        {
            TextTag(builder, 0, "p", L["Costs_LoadFailed"],
                ("class", "finance-page__status finance-page__status--error"), ("role", "alert"), ("data-testid", "finance-costs-load-failed"));
        }
        else if (_costRows.Count == 0)
        {
            TextTag(builder, 1, "p", L["Costs_Empty"],
                ("class", "finance-page__status"), ("role", "status"), ("data-testid", "finance-costs-empty"));
        }
        else
        {
            OpenTag(builder, 2, "table", ("class", "finance-page__table"));
            TableHead(builder, 0, true,
                L["Costs_Field_Month"],
                L["Costs_Field_Category"],
                L["Costs_Field_Description"],
                L["Costs_Field_Dimension1"],
                L["Costs_Field_Dimension2"],
                L["Costs_Field_GrossAmount"],
                L["Costs_Field_DiscountAmount"],
                L["Costs_Field_NetAmount"],
                L["Costs_Field_Currency"],
                L["Costs_Field_FxRate"],
                L["Costs_Field_AllocationPercent"]);
            OpenTag(builder, 1, "tbody");
            // Rows keep list order: after a reload, saved rows come first and rows never saved
            // follow them.
            foreach (var row in _costRows)
            {
                BuildManualCostRow(builder, row);
            }

            CloseTag(builder);
            CloseTag(builder);
        }

        CloseTag(builder);

        OpenTag(builder, 3, "div", ("class", "finance-page__action-row"));
        ButtonTag(builder, 0, "os-btn os-btn-outline", false,
            EventCallback.Factory.Create(this, AddManualCostRow),
            "finance-costs-add-row", L["Costs_AddRow"]);
        CloseTag(builder);

        CloseTag(builder);
    }

    private void BuildManualCostRow(RenderTreeBuilder builder, ManualCostRowModel row)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "data-testid", "finance-costs-row-" + row.Key);
        builder.AddAttribute(2, CssScope);
        // Keying the tr by row.Key lets the renderer match rows across renders after insertions
        // and removals, so typed input stays with the right row. Test ids include the same key.
        builder.SetKey(row.Key);

        // The month cell uses a custom change handler instead of a binder, so a bad value falls
        // back to the row's current month.
        ChangeCell(builder, 3, "month", "finance-costs-month-" + row.Key, row.PeriodMonth.ToString("yyyy-MM"),
            OnChange(e => row.PeriodMonth = ParseMonth(e.Value?.ToString(), row.PeriodMonth)));
        BoundCell(builder, 4, "text", "finance-costs-category-" + row.Key, row.Category, v => row.Category = v, null);
        BoundCell(builder, 5, "text", "finance-costs-description-" + row.Key, row.Description, v => row.Description = v, null);
        BoundCell(builder, 6, "text", "finance-costs-dimension1-" + row.Key, row.Dimension1, v => row.Dimension1 = v, null);
        BoundCell(builder, 7, "text", "finance-costs-dimension2-" + row.Key, row.Dimension2, v => row.Dimension2 = v, null);
        // Amounts are minor units of the row's currency. They bind as whole numbers with the
        // invariant culture, which matches how number inputs report their values.
        BoundCell(builder, 8, "number", "finance-costs-gross-" + row.Key, row.GrossAmountMinor, v => row.GrossAmountMinor = v, CultureInfo.InvariantCulture);
        BoundCell(builder, 9, "number", "finance-costs-discount-" + row.Key, row.DiscountAmountMinor, v => row.DiscountAmountMinor = v, CultureInfo.InvariantCulture);
        BoundCell(builder, 10, "number", "finance-costs-net-" + row.Key, row.NetAmountMinor, v => row.NetAmountMinor = v, CultureInfo.InvariantCulture);
        // maxlength 3 limits the currency code to three characters in the browser.
        BoundCell(builder, 11, "text", "finance-costs-currency-" + row.Key, row.Currency, v => row.Currency = v, null, maxLength: "3");
        // The exchange rate is nullable, so an empty input binds as null. step 0.0001 lets the
        // browser accept four decimal places.
        BoundCell(builder, 12, "number", "finance-costs-fxrate-" + row.Key, row.FxRateToEur, v => row.FxRateToEur = v, CultureInfo.InvariantCulture, step: "0.0001");
        BoundCell(builder, 13, "number", "finance-costs-allocation-" + row.Key, row.AllocationPercent, v => row.AllocationPercent = v, CultureInfo.InvariantCulture, step: "0.1");
        // Both closures capture this exact row object, so the handlers act on it directly instead
        // of looking it up by key.
        RowActions(builder, 14, "finance-costs", row.Key, row.Busy,
            row.Busy ? L["Costs_Saving"] : L["Costs_Save"], () => SaveManualCostAsync(row),
            L["Costs_Remove"], () => RemoveManualCostRowAsync(row),
            row.Status);

        builder.CloseElement();
    }

    /// <summary>
    /// The load error is checked before the row count because a failed load always leaves the list
    /// empty. The add button stays available in every state.
    /// </summary>
    private void BuildSubscriptions(RenderTreeBuilder builder, int sequence)
    {
        OpenTag(builder, sequence, "section", ("class", "finance-page__section os-card"), ("aria-labelledby", "finance-subscriptions-heading"));
        TextTag(builder, 0, "h2", L["Subscriptions_Title"], ("id", "finance-subscriptions-heading"));
        TextTag(builder, 1, "p", L["Subscriptions_Lede"], ("class", "finance-page__lede"));

        OpenTag(builder, 2, "div", ("class", "finance-page__table-scroll"), ("data-testid", "finance-subscriptions-table"));
        if (_subscriptionsLoadFailed)
        {
            TextTag(builder, 0, "p", L["Subscriptions_LoadFailed"],
                ("class", "finance-page__status finance-page__status--error"), ("role", "alert"), ("data-testid", "finance-subscriptions-load-failed"));
        }
        else if (_subscriptionRows.Count == 0)
        {
            TextTag(builder, 1, "p", L["Subscriptions_Empty"],
                ("class", "finance-page__status"), ("role", "status"), ("data-testid", "finance-subscriptions-empty"));
        }
        else
        {
            OpenTag(builder, 2, "table", ("class", "finance-page__table"));
            TableHead(builder, 0, true,
                L["Subscriptions_Field_Name"],
                L["Subscriptions_Field_Vendor"],
                L["Subscriptions_Field_Category"],
                L["Subscriptions_Field_MonthlyAmount"],
                L["Subscriptions_Field_Currency"],
                L["Subscriptions_Field_Quantity"],
                L["Subscriptions_Field_StartMonth"],
                L["Subscriptions_Field_EndMonth"],
                L["Subscriptions_Field_AllocationPercent"],
                L["Subscriptions_Field_Notes"]);
            OpenTag(builder, 1, "tbody");
            foreach (var row in _subscriptionRows)
            {
                BuildSubscriptionRow(builder, row);
            }

            CloseTag(builder);
            CloseTag(builder);
        }

        CloseTag(builder);

        OpenTag(builder, 3, "div", ("class", "finance-page__action-row"));
        ButtonTag(builder, 0, "os-btn os-btn-outline", false,
            EventCallback.Factory.Create(this, AddSubscriptionRow),
            "finance-subscriptions-add-row", L["Subscriptions_AddRow"]);
        CloseTag(builder);

        CloseTag(builder);
    }

    /// <summary>
    /// Each row is built like a manual cost row: a keyed tr, one input per field, and the shared
    /// save and remove actions.
    /// </summary>
    private void BuildSubscriptionRow(RenderTreeBuilder builder, SubscriptionRowModel row)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "data-testid", "finance-subscriptions-row-" + row.Key);
        builder.AddAttribute(2, CssScope);
        builder.SetKey(row.Key);

        BoundCell(builder, 3, "text", "finance-subscriptions-name-" + row.Key, row.Name, v => row.Name = v, null);
        BoundCell(builder, 4, "text", "finance-subscriptions-vendor-" + row.Key, row.Vendor, v => row.Vendor = v, null);
        BoundCell(builder, 5, "text", "finance-subscriptions-category-" + row.Key, row.Category, v => row.Category = v, null);
        BoundCell(builder, 6, "number", "finance-subscriptions-amount-" + row.Key, row.MonthlyAmountMinor, v => row.MonthlyAmountMinor = v, CultureInfo.InvariantCulture);
        BoundCell(builder, 7, "text", "finance-subscriptions-currency-" + row.Key, row.Currency, v => row.Currency = v, null, maxLength: "3");
        // min 1 keeps the browser's quantity picker at one or more.
        BoundCell(builder, 8, "number", "finance-subscriptions-quantity-" + row.Key, row.Quantity, v => row.Quantity = v, CultureInfo.InvariantCulture, min: "1");
        // Clearing or garbling the start month keeps the previous month, because it is not
        // nullable.
        ChangeCell(builder, 9, "month", "finance-subscriptions-startmonth-" + row.Key, row.StartMonth.ToString("yyyy-MM"),
            OnChange(e => row.StartMonth = ParseMonth(e.Value?.ToString(), row.StartMonth)));
        // Clearing the end month sets it to null, because ParseOptionalMonth returns null for
        // empty or unparsable input.
        ChangeCell(builder, 10, "month", "finance-subscriptions-endmonth-" + row.Key, row.EndMonth?.ToString("yyyy-MM"),
            OnChange(e => row.EndMonth = ParseOptionalMonth(e.Value?.ToString())));
        BoundCell(builder, 11, "number", "finance-subscriptions-allocation-" + row.Key, row.AllocationPercent, v => row.AllocationPercent = v, CultureInfo.InvariantCulture, step: "0.1");
        BoundCell(builder, 12, "text", "finance-subscriptions-notes-" + row.Key, row.Notes, v => row.Notes = v, null);
        RowActions(builder, 13, "finance-subscriptions", row.Key, row.Busy,
            row.Busy ? L["Subscriptions_Saving"] : L["Subscriptions_Save"], () => SaveSubscriptionAsync(row),
            L["Subscriptions_Remove"], () => RemoveSubscriptionRowAsync(row),
            row.Status);

        builder.CloseElement();
    }

    /// <summary>
    /// There is no add-row button here. Apart from loading, new invoice rows come only from
    /// CreateProposalAsync.
    /// </summary>
    private void BuildInvoices(RenderTreeBuilder builder, int sequence)
    {
        OpenTag(builder, sequence, "section", ("class", "finance-page__section os-card"), ("aria-labelledby", "finance-invoices-heading"));
        TextTag(builder, 0, "h2", L["Invoices_Title"], ("id", "finance-invoices-heading"));
        TextTag(builder, 1, "p", L["Invoices_Lede"], ("class", "finance-page__lede"));

        OpenTag(builder, 2, "div", ("class", "finance-page__table-scroll"), ("data-testid", "finance-invoices-table"));
        if (_invoicesLoadFailed)
        {
            TextTag(builder, 0, "p", L["Invoices_LoadFailed"],
                ("class", "finance-page__status finance-page__status--error"), ("role", "alert"), ("data-testid", "finance-invoices-load-failed"));
        }
        else if (_invoiceRows.Count == 0)
        {
            TextTag(builder, 1, "p", L["Invoices_Empty"],
                ("class", "finance-page__status"), ("role", "status"), ("data-testid", "finance-invoices-empty"));
        }
        else
        {
            OpenTag(builder, 2, "table", ("class", "finance-page__table"));
            TableHead(builder, 0, true,
                L["Invoices_Field_Number"],
                L["Invoices_Field_Status"],
                L["Invoices_Field_IssueDate"],
                L["Invoices_Field_DueDate"],
                L["Invoices_Field_PeriodFrom"],
                L["Invoices_Field_PeriodTo"],
                L["Invoices_Field_Net"],
                L["Invoices_Field_Vat"],
                L["Invoices_Field_Gross"],
                L["Invoices_Field_PaidAmount"],
                L["Invoices_Field_PaidDate"],
                L["Invoices_Field_Description"]);
            OpenTag(builder, 1, "tbody");
            foreach (var row in _invoiceRows)
            {
                BuildInvoiceRow(builder, row);
            }

            CloseTag(builder);
            CloseTag(builder);
        }

        CloseTag(builder);

        CloseTag(builder);
    }

    private void BuildInvoiceRow(RenderTreeBuilder builder, InvoiceRowModel row)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "data-testid", "finance-invoices-row-" + row.Key);
        builder.AddAttribute(2, CssScope);
        builder.SetKey(row.Key);

        OpenTag(builder, 3, "td");
        TextTag(builder, 0, "span", row.InvoiceNumber);
        // The overdue badge reflects IsOverdue as the server reported it, on load and after each
        // successful save. Editing dates locally does not change it.
        if (row.IsOverdue)
        {
            TextTag(builder, 1, "span", L["Invoices_Overdue"],
                ("class", "finance-page__badge finance-page__badge--overdue"),
                ("data-testid", "finance-invoices-overdue-" + row.Key));
        }

        CloseTag(builder);

        OpenTag(builder, 4, "td");
        // The status select is built by hand because it needs option children, but it binds like
        // BoundInput: the value is formatted, onchange writes back through a binder, and
        // SetUpdatesAttributeName stops the renderer from resetting the selection from a stale
        // frame.
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "os-input");
        builder.AddAttribute(2, "data-testid", "finance-invoices-status-" + row.Key);
        builder.AddAttribute(3, "disabled", InvoicesReadOnly);
        builder.AddAttribute(4, "value", BindConverter.FormatValue(row.Status));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, v => row.Status = v, row.Status));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(6, CssScope);
        // Every option uses sequence 7 inside the loop. Each TextTag opens its own region, and the
        // status list is fixed.
        foreach (var status in InvoiceStatuses)
        {
            TextTag(builder, 7, "option", status, ("value", status));
        }

        builder.CloseElement();
        CloseTag(builder);

        // The issue date is not nullable, so clearing or garbling the field keeps the previous
        // date. The due and paid dates clear to null instead.
        ChangeCell(builder, 5, "date", "finance-invoices-issuedate-" + row.Key, row.IssueDate.ToString("yyyy-MM-dd"),
            OnChange(e => row.IssueDate = ParseOptionalDate(e.Value?.ToString()) ?? row.IssueDate), InvoicesReadOnly);
        ChangeCell(builder, 6, "date", "finance-invoices-duedate-" + row.Key, row.DueDate?.ToString("yyyy-MM-dd"),
            OnChange(e => row.DueDate = ParseOptionalDate(e.Value?.ToString())), InvoicesReadOnly);
        ChangeCell(builder, 7, "month", "finance-invoices-periodfrom-" + row.Key, row.PeriodFromMonth.ToString("yyyy-MM"),
            OnChange(e => row.PeriodFromMonth = ParseMonth(e.Value?.ToString(), row.PeriodFromMonth)), InvoicesReadOnly);
        ChangeCell(builder, 8, "month", "finance-invoices-periodto-" + row.Key, row.PeriodToMonth.ToString("yyyy-MM"),
            OnChange(e => row.PeriodToMonth = ParseMonth(e.Value?.ToString(), row.PeriodToMonth)), InvoicesReadOnly);
        // Net and VAT both go through OnInvoiceNetOrVatChanged, so gross is recomputed on every
        // change. Each call passes only the field that changed.
        ChangeCell(builder, 9, "number", "finance-invoices-net-" + row.Key, row.NetEurCents,
            OnChange(e => OnInvoiceNetOrVatChanged(row, e.Value?.ToString(), null)), InvoicesReadOnly);
        ChangeCell(builder, 10, "number", "finance-invoices-vat-" + row.Key, row.VatEurCents,
            OnChange(e => OnInvoiceNetOrVatChanged(row, null, e.Value?.ToString())), InvoicesReadOnly);
        // Gross is shown as text, not as an input. It equals net plus VAT after any edit; until
        // then it is the loaded server value.
        TextTag(builder, 11, "td", FormatEur(row.GrossEurCents), ("data-testid", "finance-invoices-gross-" + row.Key));
        // The paid amount is bound in cents directly, and nothing here ties it to gross.
        BoundCell(builder, 12, "number", "finance-invoices-paidamount-" + row.Key, row.PaidAmountEurCents, v => row.PaidAmountEurCents = v,
            CultureInfo.InvariantCulture, InvoicesReadOnly);
        ChangeCell(builder, 13, "date", "finance-invoices-paiddate-" + row.Key, row.PaidDate?.ToString("yyyy-MM-dd"),
            OnChange(e => row.PaidDate = ParseOptionalDate(e.Value?.ToString())), InvoicesReadOnly);
        BoundCell(builder, 14, "text", "finance-invoices-description-" + row.Key, row.Description, v => row.Description = v, null, InvoicesReadOnly);

        // Read-only users get a note in the action cell instead of buttons.
        OpenTag(builder, 15, "td");
        if (!CanManageFinance)
        {
            TextTag(builder, 0, "span", L["Invoices_ReadOnly"],
                ("class", "finance-page__save-status"), ("role", "note"), ("data-testid", "finance-invoices-readonly-" + row.Key));
        }
        else
        {
            OpenTag(builder, 1, "div", ("class", "finance-page__action-row"));
            ButtonTag(builder, 0, "os-btn os-btn--primary", row.Busy,
                EventCallback.Factory.Create(this, () => SaveInvoiceAsync(row)),
                "finance-invoices-save-" + row.Key,
                row.Busy ? L["Invoices_Saving"] : L["Invoices_Save"]);
            // Discard appears only for saved drafts. The ordinal comparison requires the status to
            // match the select option's exact casing.
            if (string.Equals(row.Status, "Draft", StringComparison.Ordinal) && row.Id.HasValue)
            {
                ButtonTag(builder, 1, "os-btn os-btn-outline", row.Busy,
                    EventCallback.Factory.Create(this, () => DiscardInvoiceAsync(row)),
                    "finance-invoices-discard-" + row.Key, L["Invoices_Discard"]);
            }

            // Delete is offered for every row. For a row that was never saved it only drops the
            // row locally.
            ButtonTag(builder, 2, "os-btn os-btn-outline", row.Busy,
                EventCallback.Factory.Create(this, () => DeleteInvoiceAsync(row)),
                "finance-invoices-delete-" + row.Key, L["Invoices_Delete"]);
            if (!string.IsNullOrEmpty(row.Status_Message))
            {
                TextTag(builder, 3, "span", row.Status_Message,
                    ("class", "finance-page__save-status"), ("role", "status"), ("data-testid", "finance-invoices-status-message-" + row.Key));
            }

            CloseTag(builder);
        }

        CloseTag(builder);

        builder.CloseElement();
    }

    /// <summary>
    /// Lists per-source data-quality figures from the overview, then an always-present note about
    /// the credits gap.
    /// </summary>
    private void BuildDataQuality(RenderTreeBuilder builder, int sequence)
    {
        OpenTag(builder, sequence, "section", ("class", "finance-page__section os-card"), ("aria-labelledby", "finance-quality-heading"));
        TextTag(builder, 0, "h2", L["DataQuality_Title"], ("id", "finance-quality-heading"));
        TextTag(builder, 1, "p", L["DataQuality_Lede"], ("class", "finance-page__lede"));

        OpenTag(builder, 2, "div", ("class", "finance-page__table-scroll"), ("data-testid", "finance-data-quality"));
        if (_overview!.DataQuality.Count == 0)
        {
            TextTag(builder, 0, "p", L["DataQuality_Empty"],
                ("class", "finance-page__status"), ("role", "status"), ("data-testid", "finance-quality-empty"));
        }
        else
        {
            OpenTag(builder, 1, "table", ("class", "finance-page__table"));
            TableHead(builder, 0, false,
                L["DataQuality_Source"],
                L["DataQuality_LastRun"],
                L["DataQuality_EstimatedMonths"],
                L["DataQuality_UnconvertibleRows"]);
            OpenTag(builder, 1, "tbody");
            foreach (var quality in _overview!.DataQuality)
            {
                OpenTag(builder, 0, "tr", ("data-testid", "finance-quality-row-" + quality.Source));
                TextTag(builder, 0, "th", quality.Source, ("scope", "row"));
                // A missing last run shows the localized "never" text. A present one is printed in
                // a fixed 24-hour format with a UTC suffix and is not converted to local time.
                TextTag(builder, 1, "td", quality.LastSuccessfulRunUtc is { } lastRun
                    ? lastRun.ToString("yyyy-MM-dd HH:mm") + " UTC"
                    : L["DataQuality_LastRun_Never"].Value);
                // An estimated-month count above zero adds a highlight class. At zero the class
                // value is null, so the attribute is left out.
                TextTag(builder, 2, "td", L["DataQuality_EstimatedMonths", quality.EstimatedMonths],
                    ("class", quality.EstimatedMonths > 0 ? "finance-page__quality-estimated" : null),
                    ("data-testid", "finance-quality-estimated-" + quality.Source));
                TextTag(builder, 3, "td", L["DataQuality_UnconvertibleRows", quality.UnconvertibleRows]);
                CloseTag(builder);
            }

            CloseTag(builder);
            CloseTag(builder);
        }

        CloseTag(builder);

        // This note renders whether or not any data-quality rows exist.
        TextTag(builder, 3, "p", L["DataQuality_CreditsGap"],
            ("class", "finance-page__note"), ("role", "note"), ("data-testid", "finance-quality-credits-gap"));

        CloseTag(builder);
    }

    /// <summary>Opens an element (inside its own sequence region) with the given attributes and the
    /// page's scoped-CSS attribute. Null and <c>false</c> attribute values are omitted.</summary>
    private static void OpenTag(RenderTreeBuilder builder, int sequence, string tag, params (string Name, object? Value)[] attributes)
    {
        // Each element gets its own region, so the numbers inside it restart: 0 for the element
        // and 1 upward for attributes. Callers can therefore reuse small sequence numbers without
        // clashing with siblings. The scope attribute takes the next free number; with two
        // attributes the sequence runs 0, 1, 2, then 3 for the scope.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, tag);
        for (var i = 0; i < attributes.Length; i++)
        {
            builder.AddAttribute(i + 1, attributes[i].Name, attributes[i].Value);
        }

        builder.AddAttribute(attributes.Length + 1, CssScope);
    }

    /// <summary>
    /// Must be called exactly once per OpenTag, and closes the element before its region.
    /// </summary>
    private static void CloseTag(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Opens the element, adds the text as its only content, and closes it again. Null text adds
    /// nothing visible.
    /// </summary>
    private static void TextTag(RenderTreeBuilder builder, int sequence, string tag, string? text, params (string Name, object? Value)[] attributes)
    {
        OpenTag(builder, sequence, tag, attributes);
        builder.AddContent(0, text);
        CloseTag(builder);
    }

    /// <summary>
    /// disabled is passed as a boolean, so false leaves the attribute off and true renders it.
    /// </summary>
    private static void ButtonTag(RenderTreeBuilder builder, int sequence, string cssClass, bool disabled, EventCallback onClick, string testId, string text)
        => TextTag(builder, sequence, "button", text,
            ("type", "button"), ("class", cssClass), ("disabled", disabled), ("onclick", onClick), ("data-testid", testId));

    /// <summary>Opens a field label with its caption; the caller adds the input and closes the label.</summary>
    private static void OpenField(RenderTreeBuilder builder, int sequence, string label)
    {
        // The label is left open on return. Callers add their input at sequence 2 and then call
        // CloseTag themselves.
        OpenTag(builder, sequence, "label", ("class", "finance-page__field"));
        TextTag(builder, 1, "span", label);
    }

    /// <summary>
    /// The value class can be overridden, which the contribution KPI uses to add its negative
    /// style.
    /// </summary>
    private static void Kpi(RenderTreeBuilder builder, int sequence, string testId, string label, long cents, string valueClass = "finance-page__kpi-value")
    {
        OpenTag(builder, sequence, "div", ("class", "finance-page__kpi"), ("data-testid", testId));
        TextTag(builder, 0, "span", label, ("class", "finance-page__kpi-label"));
        TextTag(builder, 1, "span", FormatEur(cents), ("class", valueClass));
        CloseTag(builder);
    }

    private static void SettlementStep(RenderTreeBuilder builder, int sequence, string label, long cents)
    {
        OpenTag(builder, sequence, "li");
        TextTag(builder, 0, "span", label);
        TextTag(builder, 1, "strong", FormatEur(cents));
        CloseTag(builder);
    }

    /// <summary>
    /// Wraps the chart component in a div that carries the test id. ElementId and Config are passed
    /// straight through as parameters.
    /// </summary>
    private static void Chart(RenderTreeBuilder builder, int sequence, string testId, string elementId, AnalyticsChartConfig config)
    {
        OpenTag(builder, sequence, "div", ("data-testid", testId));
        builder.OpenComponent<AnalyticsChart>(0);
        builder.AddComponentParameter(1, "ElementId", elementId);
        builder.AddComponentParameter(2, "Config", config);
        builder.CloseComponent();
        CloseTag(builder);
    }

    /// <summary>
    /// Instance method rather than static because the empty-state text needs the localizer. The
    /// config function runs only when hasData is true.
    /// </summary>
    private void BreakdownCard(RenderTreeBuilder builder, int sequence, string title, bool hasData, string chartTestId, string elementId, Func<AnalyticsChartConfig> config, string emptyTestId)
    {
        OpenTag(builder, sequence, "div", ("class", "os-card finance-page__breakdown-card"));
        TextTag(builder, 0, "h3", title);
        if (hasData)
        {
            Chart(builder, 1, chartTestId, elementId, config());
        }
        else
        {
            TextTag(builder, 2, "p", L["Breakdown_Empty"],
                ("class", "finance-page__status"), ("role", "status"), ("data-testid", emptyTestId));
        }

        CloseTag(builder);
    }

    /// <summary>
    /// actionColumn adds an empty trailing header above the per-row action cell. The data-quality
    /// table passes false because its rows have no actions.
    /// </summary>
    private static void TableHead(RenderTreeBuilder builder, int sequence, bool actionColumn, params string[] labels)
    {
        OpenTag(builder, sequence, "thead");
        OpenTag(builder, 0, "tr");
        foreach (var label in labels)
        {
            TextTag(builder, 0, "th", label, ("scope", "col"));
        }

        if (actionColumn)
        {
            OpenTag(builder, 1, "th", ("scope", "col"));
            CloseTag(builder);
        }

        CloseTag(builder);
        CloseTag(builder);
    }

    /// <summary>
    /// Callbacks created with this as the receiver re-render the component once the handler
    /// finishes. Handlers only call StateHasChanged themselves when they need a render partway
    /// through.
    /// </summary>
    private EventCallback<ChangeEventArgs> OnChange(Action<ChangeEventArgs> handler)
        => EventCallback.Factory.Create(this, handler);

    /// <summary>
    /// For async handlers the re-render follows completion of the returned task, which is how the
    /// range pickers show freshly loaded data.
    /// </summary>
    private EventCallback<ChangeEventArgs> OnChange(Func<ChangeEventArgs, Task> handler)
        => EventCallback.Factory.Create(this, handler);

    /// <summary>
    /// Unlike BoundInput, this only sets the displayed value. Parsing, and the fallback for bad
    /// input, are left to the change handler.
    /// </summary>
    private static void ChangeInput(RenderTreeBuilder builder, int sequence, string type, string testId, object? value, EventCallback<ChangeEventArgs> onChange, bool disabled = false)
    {
        OpenTag(builder, sequence, "input",
            ("type", type), ("class", "os-input"), ("data-testid", testId), ("disabled", disabled), ("value", value), ("onchange", onChange));
        CloseTag(builder);
    }

    /// <summary>
    /// Wraps ChangeInput in a table cell, passing the disabled flag through.
    /// </summary>
    private static void ChangeCell(RenderTreeBuilder builder, int sequence, string type, string testId, object? value, EventCallback<ChangeEventArgs> onChange, bool disabled = false)
    {
        OpenTag(builder, sequence, "td");
        ChangeInput(builder, 0, type, testId, value, onChange, disabled);
        CloseTag(builder);
    }

    /// <summary>Renders a two-way bound <c>input</c> (value + onchange binder).</summary>
    private void BoundInput<T>(RenderTreeBuilder builder, int sequence, string type, string testId, T value, Action<T> setter, CultureInfo? culture,
        bool disabled = false, string? step = null, string? min = null, string? maxLength = null)
    {
        // step, min and maxlength are always added at fixed sequence numbers, and null values are
        // left off the element. This keeps the frame shape the same for every call.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", type);
        builder.AddAttribute(2, "step", step);
        builder.AddAttribute(3, "min", min);
        builder.AddAttribute(4, "maxlength", maxLength);
        builder.AddAttribute(5, "class", "os-input");
        builder.AddAttribute(6, "data-testid", testId);
        builder.AddAttribute(7, "disabled", disabled);
        // Formatting and parsing use the same culture, so values round-trip. When the binder
        // cannot convert an entry, it falls back to the value passed in here.
        builder.AddAttribute(8, "value", BindConverter.FormatValue(value, culture));
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, culture));
        // Marks value as written by onchange, so the renderer accepts the browser's current
        // contents as the new value instead of reapplying the old one.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(10, CssScope);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BoundCell<T>(RenderTreeBuilder builder, int sequence, string type, string testId, T value, Action<T> setter, CultureInfo? culture,
        bool disabled = false, string? step = null, string? min = null, string? maxLength = null)
    {
        OpenTag(builder, sequence, "td");
        BoundInput(builder, 0, type, testId, value, setter, culture, disabled, step, min, maxLength);
        CloseTag(builder);
    }

    /// <summary>
    /// Shared save and remove cell for manual cost and subscription rows. Both buttons are disabled
    /// while busy, and the status span appears only when there is text.
    /// </summary>
    private void RowActions(RenderTreeBuilder builder, int sequence, string testIdPrefix, string key, bool busy,
        string saveText, Func<Task> save, string removeText, Func<Task> remove, string? status)
    {
        OpenTag(builder, sequence, "td");
        OpenTag(builder, 0, "div", ("class", "finance-page__action-row"));
        ButtonTag(builder, 0, "os-btn os-btn--primary", busy, EventCallback.Factory.Create(this, save), $"{testIdPrefix}-save-{key}", saveText);
        ButtonTag(builder, 1, "os-btn os-btn-outline", busy, EventCallback.Factory.Create(this, remove), $"{testIdPrefix}-remove-{key}", removeText);
        if (!string.IsNullOrEmpty(status))
        {
            TextTag(builder, 2, "span", status,
                ("class", "finance-page__save-status"), ("role", "status"), ("data-testid", $"{testIdPrefix}-status-{key}"));
        }

        CloseTag(builder);
        CloseTag(builder);
    }

    /// <summary>
    /// Loads run after the first render so the loading text appears first. They run one after
    /// another, so a slow overview delays the rest. Manual costs and subscriptions are fetched only
    /// for managers, whose sections are the only ones that show them. InvokeAsync queues the final
    /// render, because a lifecycle method does not re-render on its own after an await.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_initialLoadDone)
        {
            _initialLoadDone = true;
            await LoadAsync();
            if (CanManageFinance)
            {
                await LoadManualCostsAsync();
                await LoadSubscriptionsAsync();
            }

            await LoadInvoicesAsync();
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// A null result is the only failure signal. A later successful load clears the flag again.
    /// </summary>
    private async Task LoadAsync()
    {
        _overview = await Api.GetFinanceOverviewAsync(_overviewFrom, _overviewTo);
        _loadFailed = _overview is null;
    }

    /// <summary>
    /// Reloads the overview and the range-scoped manual costs. Subscriptions and invoices are
    /// fetched without a range, so they are left alone. Unparsable input keeps the previous month,
    /// and the reload still runs.
    /// </summary>
    private async Task OnOverviewFromChangedAsync(ChangeEventArgs e)
    {
        _overviewFrom = ParseMonth(e.Value?.ToString(), _overviewFrom);
        await LoadAsync();
        if (CanManageFinance)
        {
            await LoadManualCostsAsync();
        }
    }

    /// <summary>
    /// Same flow as the start-month handler, applied to the end of the range.
    /// </summary>
    private async Task OnOverviewToChangedAsync(ChangeEventArgs e)
    {
        _overviewTo = ParseMonth(e.Value?.ToString(), _overviewTo);
        await LoadAsync();
        if (CanManageFinance)
        {
            await LoadManualCostsAsync();
        }
    }

    /// <summary>
    /// Only saved rows, the ones with an Id, are replaced. Rows awaiting their first save stay and
    /// end up after the reloaded ones, because InsertRange puts loaded rows at index 0. For
    /// example, three saved rows and one unsaved row become the fresh server rows followed by that
    /// one unsaved row. After a failed load the saved rows are still removed, leaving only unsaved
    /// ones.
    /// </summary>
    private async Task LoadManualCostsAsync()
    {
        var loaded = await Api.GetManualCostsAsync(_overviewFrom, _overviewTo);
        _costsLoadFailed = loaded is null;
        _costRows.RemoveAll(r => r.Id is not null);
        if (loaded is not null)
        {
            _costRows.InsertRange(0, loaded.Select(ManualCostRowModel.From));
        }
    }

    /// <summary>
    /// The list is cleared before the result is checked, so any unsaved subscription rows are
    /// dropped on every reload.
    /// </summary>
    private async Task LoadSubscriptionsAsync()
    {
        var loaded = await Api.GetCostSubscriptionsAsync();
        _subscriptionsLoadFailed = loaded is null;
        _subscriptionRows.Clear();
        if (loaded is not null)
        {
            _subscriptionRows.AddRange(loaded.Select(SubscriptionRowModel.From));
        }
    }

    /// <summary>
    /// Same clear-then-fill pattern as subscriptions. A proposal row added locally is replaced by
    /// whatever the server returns.
    /// </summary>
    private async Task LoadInvoicesAsync()
    {
        var loaded = await Api.GetSupplierInvoicesAsync();
        _invoicesLoadFailed = loaded is null;
        _invoiceRows.Clear();
        if (loaded is not null)
        {
            _invoiceRows.AddRange(loaded.Select(InvoiceRowModel.From));
        }
    }

    // A new manual entry defaults to the current month; the user can correct the month inline.
    private void AddManualCostRow()
    {
        // No explicit render is needed here; the add button's callback re-renders the page after
        // this returns.
        var now = DateTime.UtcNow;
        _costRows.Add(new ManualCostRowModel { PeriodMonth = new DateOnly(now.Year, now.Month, 1) });
    }

    /// <summary>
    /// A new subscription starts at the current UTC month with no end month, and takes the model's
    /// other defaults.
    /// </summary>
    private void AddSubscriptionRow()
    {
        _subscriptionRows.Add(new SubscriptionRowModel { StartMonth = new DateOnly(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1) });
    }

    /// <summary>
    /// Busy is set and rendered before the await, so both row buttons are disabled during the
    /// request.
    /// </summary>
    private async Task SaveManualCostAsync(ManualCostRowModel row)
    {
        row.Busy = true;
        row.Status = null;
        StateHasChanged();

        // Blank dimensions are sent as null. A gross amount of 0 is replaced by net: gross 0 with
        // net 5000 sends 5000 as gross.
        var request = new SaveManualCostEntryRequest(
            row.ExternalKey,
            row.PeriodMonth,
            row.Category,
            row.Description,
            string.IsNullOrWhiteSpace(row.Dimension1) ? null : row.Dimension1,
            string.IsNullOrWhiteSpace(row.Dimension2) ? null : row.Dimension2,
            // An empty gross amount defaults to the net amount.
            row.GrossAmountMinor == 0 ? row.NetAmountMinor : row.GrossAmountMinor,
            row.DiscountAmountMinor,
            row.NetAmountMinor,
            row.Currency,
            row.FxRateToEur,
            row.AllocationPercent);

        // On success the server's Id and ExternalKey are copied onto the row, so the next save of
        // this row sends that ExternalKey. Key is never changed, so the row keeps its render
        // identity.
        var saved = await Api.SaveManualCostAsync(request);
        row.Busy = false;

        if (saved is null)
        {
            row.Status = L["Costs_SaveFailed"].Value;
        }
        else
        {
            row.Id = saved.Id;
            row.ExternalKey = saved.ExternalKey;
            row.Status = L["Costs_SaveSuccess"].Value;
        }
    }

    /// <summary>
    /// A saved row is removed only after the server confirms the delete. On failure it stays with
    /// an error status.
    /// </summary>
    private async Task RemoveManualCostRowAsync(ManualCostRowModel row)
    {
        if (row.Id is not { } id)
        {
            // Never saved - nothing on the server to delete, just drop the unsaved row locally.
            _costRows.Remove(row);
            return;
        }

        row.Busy = true;
        row.Status = null;
        StateHasChanged();

        var deleted = await Api.DeleteCostEntryAsync(id);
        row.Busy = false;
        if (deleted)
        {
            _costRows.Remove(row);
        }
        else
        {
            row.Status = L["Costs_RemoveFailed"].Value;
        }
    }

    /// <summary>
    /// Same busy and status flow as manual costs. The request carries no Id, and only the Id from
    /// the response is written back to the row.
    /// </summary>
    private async Task SaveSubscriptionAsync(SubscriptionRowModel row)
    {
        row.Busy = true;
        row.Status = null;
        StateHasChanged();

        var request = new SaveCostSubscriptionRequest(
            row.Name,
            row.Vendor,
            row.Category,
            row.MonthlyAmountMinor,
            row.Currency,
            row.Quantity,
            row.StartMonth,
            row.EndMonth,
            row.AllocationPercent,
            row.Notes);

        var saved = await Api.SaveCostSubscriptionAsync(request);
        row.Busy = false;
        row.Status = saved is null ? L["Subscriptions_SaveFailed"].Value : L["Subscriptions_SaveSuccess"].Value;
        if (saved is not null)
        {
            row.Id = saved.Id;
        }
    }

    /// <summary>
    /// Mirrors RemoveManualCostRowAsync: unsaved rows are dropped locally, saved ones are removed
    /// only after a confirmed delete.
    /// </summary>
    private async Task RemoveSubscriptionRowAsync(SubscriptionRowModel row)
    {
        if (row.Id is not { } id)
        {
            // Never saved - nothing on the server to delete, just drop the unsaved row locally.
            _subscriptionRows.Remove(row);
            return;
        }

        row.Busy = true;
        row.Status = null;
        StateHasChanged();

        var deleted = await Api.DeleteCostSubscriptionAsync(id);
        row.Busy = false;
        if (deleted)
        {
            _subscriptionRows.Remove(row);
        }
        else
        {
            row.Status = L["Subscriptions_RemoveFailed"].Value;
        }
    }

    /// <summary>
    /// Gross is sent as held on the row, which is net plus VAT after any local edit. On success the
    /// server's Id and overdue flag are copied back.
    /// </summary>
    private async Task SaveInvoiceAsync(InvoiceRowModel row)
    {
        row.Busy = true;
        row.Status_Message = null;
        StateHasChanged();

        var request = new SaveSupplierInvoiceRequest(
            row.InvoiceNumber,
            row.IssueDate,
            row.DueDate,
            row.PeriodFromMonth,
            row.PeriodToMonth,
            row.NetEurCents,
            row.VatEurCents,
            row.GrossEurCents,
            row.Status,
            row.PaidDate,
            row.PaidAmountEurCents,
            row.Description);

        var saved = await Api.SaveSupplierInvoiceAsync(request);
        row.Busy = false;

        if (saved is null)
        {
            row.Status_Message = L["Invoices_SaveFailed"].Value;
        }
        else
        {
            row.Id = saved.Id;
            row.IsOverdue = saved.IsOverdue;
            row.Status_Message = L["Invoices_SaveSuccess"].Value;
        }
    }

    /// <summary>
    /// The discard button exists only for saved drafts, so the guard only covers unsaved rows and
    /// returns without setting a status. A confirmed discard removes the row from the list.
    /// </summary>
    private async Task DiscardInvoiceAsync(InvoiceRowModel row)
    {
        if (row.Id is not { } id)
        {
            // New unsaved draft row - nothing on the server to discard.
            return;
        }

        row.Busy = true;
        row.Status_Message = null;
        StateHasChanged();

        var discarded = await Api.DiscardInvoiceDraftAsync(id);
        row.Busy = false;
        if (discarded)
        {
            _invoiceRows.Remove(row);
            _invoicesLoadFailed = false;
        }
        else
        {
            row.Status_Message = L["Invoices_DiscardFailed"].Value;
        }
    }

    /// <summary>
    /// Unsaved rows are dropped locally. Saved ones are removed only after the server confirms;
    /// otherwise the row shows a failure message.
    /// </summary>
    private async Task DeleteInvoiceAsync(InvoiceRowModel row)
    {
        if (row.Id is not { } id)
        {
            // New unsaved row - nothing on the server to delete, just drop the unsaved row locally.
            _invoiceRows.Remove(row);
            return;
        }

        row.Busy = true;
        row.Status_Message = null;
        StateHasChanged();

        var deleted = await Api.DeleteSupplierInvoiceAsync(id);
        row.Busy = false;
        if (deleted)
        {
            _invoiceRows.Remove(row);
        }
        else
        {
            row.Status_Message = L["Invoices_DeleteFailed"].Value;
        }
    }

    /// <summary>
    /// Parses only the value that was passed, keeps the other one, and always recomputes gross. Net
    /// 10000 and VAT 1900 give gross 11900, shown as 119,00 €. An unparsable VAT keeps the old VAT
    /// and still recomputes gross.
    /// </summary>
    private static void OnInvoiceNetOrVatChanged(InvoiceRowModel row, string? net = null, string? vat = null)
    {
        if (net is not null)
        {
            row.NetEurCents = ParseLong(net, row.NetEurCents);
        }

        if (vat is not null)
        {
            row.VatEurCents = ParseLong(vat, row.VatEurCents);
        }

        row.GrossEurCents = row.NetEurCents + row.VatEurCents;
    }

    /// <summary>
    /// Integer style with the invariant culture: a decimal point, a thousands separator or an empty
    /// string fails and returns the fallback.
    /// </summary>
    private static long ParseLong(string? value, long fallback)
        => long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;

    /// <summary>
    /// The returned proposal is appended to the invoice list, so it appears without a reload. The
    /// success message uses the invoice number from the server, not the one typed.
    /// </summary>
    private async Task CreateProposalAsync()
    {
        _proposalBusy = true;
        _proposalStatus = null;
        StateHasChanged();

        var request = new CreateInvoiceProposalRequest(
            _proposalFrom,
            _proposalTo,
            _proposalNumber,
            _proposalVatPercent);

        var proposal = await Api.CreateInvoiceProposalAsync(request);
        _proposalBusy = false;

        if (proposal is null)
        {
            _proposalStatus = L["Settlement_Proposal_Failed"].Value;
        }
        else
        {
            _invoiceRows.Add(InvoiceRowModel.From(proposal));
            _proposalStatus = L["Settlement_Proposal_Success", proposal.InvoiceNumber].Value;
        }
    }

    /// <summary>
    /// Sends the current range and the two-letter code of the current UI culture, then hands the
    /// bytes to a browser helper to save as a PDF.
    /// </summary>
    private async Task DownloadReportAsync()
    {
        if (_reportBusy)
        {
            return;
        }

        _reportBusy = true;
        _reportStatus = null;
        StateHasChanged();

        try
        {
            var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var bytes = await Api.DownloadFinanceReportAsync(_overviewFrom, _overviewTo, lang);
            // A null or empty byte array counts as failure. This return still runs the finally
            // block, which clears the busy flag.
            if (bytes is null || bytes.Length == 0)
            {
                _reportStatus = L["Report_Failed"].Value;
                return;
            }

            // The file name encodes the range. For example, July 2024 to March 2025 gives
            // GarreLor-Finance-2024-07_2025-03.pdf.
            var fileName = $"GarreLor-Finance-{_overviewFrom:yyyy-MM}_{_overviewTo:yyyy-MM}.pdf";
            var saved = false;
            try
            {
                // The browser helper reports success as a boolean. An interop exception is logged
                // and treated the same as false.
                saved = await JS.InvokeAsync<bool>("garrelorDownload.fromBytes", fileName, "application/pdf", bytes);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Finance report download JS interop failed.");
            }

            _reportStatus = saved ? null : L["Report_Failed"].Value;
        }
        finally
        {
            // Runs on every exit path, including the early failure return, so the button is always
            // re-enabled and re-rendered.
            _reportBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// First day of the current UTC month; the range end defaults to it.
    /// </summary>
    private static DateOnly CurrentMonth()
    {
        var now = DateTime.UtcNow;
        return new DateOnly(now.Year, now.Month, 1);
    }

    /// <summary>
    /// Month labels always use German formatting, so chart labels and the estimated-months note
    /// look the same in every UI language.
    /// </summary>
    private static string FormatMonth(DateOnly month) => month.ToString("MMM yyyy", CultureInfo.GetCultureInfo("de-DE"));

    /// <summary>
    /// Divides by 100m, then applies German grouping: 123456 cents renders as 1.234,56 € and -50000
    /// as -500,00 €.
    /// </summary>
    private static string FormatEur(long cents) => (cents / 100m).ToString("N2", CultureInfo.GetCultureInfo("de-DE")) + " €";

    /// <summary>
    /// Any parsed date is cut back to the first of its month. Null, empty or unparsable input
    /// returns the fallback.
    /// </summary>
    private static DateOnly ParseMonth(string? value, DateOnly fallback)
        => DateOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? new DateOnly(d.Year, d.Month, 1)
            : fallback;

    /// <summary>
    /// Returns the exact day, or null for empty or unparsable input. Each caller decides whether
    /// null clears the field or keeps the old value.
    /// </summary>
    private static DateOnly? ParseOptionalDate(string? value)
        => DateOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d
            : null;

    /// <summary>Parses an optional month value, normalized to the first of the month.</summary>
    private static DateOnly? ParseOptionalMonth(string? value)
        => DateOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? new DateOnly(d.Year, d.Month, 1)
            : null;

    /// <summary>One editable row of the Management &gt; Finance "Manual cost entries" table.</summary>
    private sealed class ManualCostRowModel
    {
        /// <summary>Locally generated, stable across the row's lifetime even before it has ever
        /// been saved (Id/ExternalKey are both server-assigned, so they cannot serve as a render
        /// key while the row is still brand new and unsaved).</summary>
        public string Key { get; private init; } = Guid.NewGuid().ToString("n");
        /// <summary>
        /// Null until the first successful save. Whether Id is present is what separates saved from
        /// unsaved rows in loading and removal.
        /// </summary>
        public int? Id { get; set; }
        /// <summary>
        /// Copied from the save response and sent again on every later save of this row.
        /// </summary>
        public string? ExternalKey { get; set; }
        public DateOnly PeriodMonth { get; set; }
        public string Category { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string? Dimension1 { get; set; }
        public string? Dimension2 { get; set; }
        /// <summary>
        /// Minor units of Currency. When saving, a gross of 0 is replaced by the net amount.
        /// </summary>
        public long GrossAmountMinor { get; set; }
        public long DiscountAmountMinor { get; set; }
        public long NetAmountMinor { get; set; }
        public string Currency { get; set; } = "EUR";
        /// <summary>
        /// Null means no rate was entered.
        /// </summary>
        public decimal? FxRateToEur { get; set; }
        /// <summary>
        /// A percentage, 100 for a new row.
        /// </summary>
        public decimal AllocationPercent { get; set; } = 100m;
        /// <summary>
        /// True during a save or remove request; it disables both row buttons.
        /// </summary>
        public bool Busy { get; set; }
        /// <summary>
        /// Result text of the last save or remove; null hides it.
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// Loaded rows use the server Id as text for their key, so the key stays the same across
        /// reloads. A row created locally keeps its GUID key after saving and is keyed by Id only
        /// once it is reloaded.
        /// </summary>
        public static ManualCostRowModel From(CostEntryDto dto) => new()
        {
            Key = dto.Id.ToString(CultureInfo.InvariantCulture),
            Id = dto.Id,
            ExternalKey = dto.ExternalKey,
            PeriodMonth = dto.PeriodMonth,
            Category = dto.Category,
            Description = dto.Description,
            Dimension1 = dto.Dimension1,
            Dimension2 = dto.Dimension2,
            GrossAmountMinor = dto.GrossAmountMinor,
            DiscountAmountMinor = dto.DiscountAmountMinor,
            NetAmountMinor = dto.NetAmountMinor,
            Currency = dto.Currency,
            FxRateToEur = dto.FxRateToEur,
            AllocationPercent = dto.AllocationPercent,
        };
    }

    /// <summary>One editable row of the Management &gt; Finance "Cost subscriptions" table.</summary>
    private sealed class SubscriptionRowModel
    {
        /// <summary>Locally generated, stable across the row's lifetime even before it has ever
        /// been saved (Id is server-assigned).</summary>
        public string Key { get; private init; } = Guid.NewGuid().ToString("n");
        /// <summary>
        /// Null until the first successful save; removal uses it to decide between a local drop and
        /// a server delete.
        /// </summary>
        public int? Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Vendor { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public long MonthlyAmountMinor { get; set; }
        public string Currency { get; set; } = "EUR";
        /// <summary>
        /// 1 for a new row.
        /// </summary>
        public int Quantity { get; set; } = 1;
        public DateOnly StartMonth { get; set; }
        /// <summary>
        /// Null when the subscription has no end month.
        /// </summary>
        public DateOnly? EndMonth { get; set; }
        public decimal AllocationPercent { get; set; } = 100m;
        public string? Notes { get; set; }
        public bool Busy { get; set; }
        public string? Status { get; set; }

        /// <summary>
        /// Key comes from the server Id, as it does for manual cost rows.
        /// </summary>
        public static SubscriptionRowModel From(CostSubscriptionDto dto) => new()
        {
            Key = dto.Id.ToString(CultureInfo.InvariantCulture),
            Id = dto.Id,
            Name = dto.Name,
            Vendor = dto.Vendor,
            Category = dto.Category,
            MonthlyAmountMinor = dto.MonthlyAmountMinor,
            Currency = dto.Currency,
            Quantity = dto.Quantity,
            StartMonth = dto.StartMonth,
            EndMonth = dto.EndMonth,
            AllocationPercent = dto.AllocationPercent,
            Notes = dto.Notes,
        };
    }

    /// <summary>One editable row of the Management &gt; Finance supplier-invoice table.</summary>
    private sealed class InvoiceRowModel
    {
        /// <summary>Locally generated, stable across the row's lifetime even before it has ever
        /// been saved (Id is server-assigned, so it cannot serve as a render key while the row is
        /// still brand new and unsaved).</summary>
        public string Key { get; private init; } = Guid.NewGuid().ToString("n");
        /// <summary>
        /// Null for a row that was never saved; save writes it back from the response.
        /// </summary>
        public int? Id { get; set; }
        public string InvoiceNumber { get; set; } = string.Empty;
        public DateOnly IssueDate { get; set; }
        public DateOnly? DueDate { get; set; }
        public DateOnly PeriodFromMonth { get; set; }
        public DateOnly PeriodToMonth { get; set; }
        public long NetEurCents { get; set; }
        public long VatEurCents { get; set; }
        /// <summary>
        /// Set to net plus VAT by OnInvoiceNetOrVatChanged once either is edited. Until then it
        /// holds the loaded value.
        /// </summary>
        public long GrossEurCents { get; set; }
        /// <summary>
        /// Draft for a new row. A value not in InvoiceStatuses has no matching option in the
        /// select.
        /// </summary>
        public string Status { get; set; } = "Draft";
        public DateOnly? PaidDate { get; set; }
        public long PaidAmountEurCents { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// Set only from server data, on load and after a successful save.
        /// </summary>
        public bool IsOverdue { get; set; }
        public bool Busy { get; set; }
        /// <summary>
        /// Result text of the last row action, kept apart from Status, which holds the invoice's
        /// status value.
        /// </summary>
        public string? Status_Message { get; set; }

        /// <summary>
        /// Key comes from the server Id, and every field, including the overdue flag, is copied as
        /// received.
        /// </summary>
        public static InvoiceRowModel From(SupplierInvoiceDto dto) => new()
        {
            Key = dto.Id.ToString(CultureInfo.InvariantCulture),
            Id = dto.Id,
            InvoiceNumber = dto.InvoiceNumber,
            IssueDate = dto.IssueDate,
            DueDate = dto.DueDate,
            PeriodFromMonth = dto.PeriodFromMonth,
            PeriodToMonth = dto.PeriodToMonth,
            NetEurCents = dto.NetEurCents,
            VatEurCents = dto.VatEurCents,
            GrossEurCents = dto.GrossEurCents,
            Status = dto.Status,
            PaidDate = dto.PaidDate,
            PaidAmountEurCents = dto.PaidAmountEurCents,
            Description = dto.Description,
            IsOverdue = dto.IsOverdue,
        };
    }
}
