/*
 * Renders a management analytics page that shows per-category engagement counts as a grouped bar
 * chart and as a table, over a trailing range of 7, 30 or 90 days, all wrapped in an AuthGate for
 * the "Analytics.View" policy. Data moves from the API call in ReloadAsync into BuildChart, which
 * stores the rows the table reads and builds the chart config from the same rows. The first fetch
 * starts in OnAfterRenderAsync once the user is signed in, and an auth-change subscription forces
 * a re-render so that a late sign-in still triggers it. Later fetches come from the range picker
 * and the retry button, and a version counter lets only the newest request's result be applied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Analytics;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// /management/analytics/engagement — per-category engagement totals
/// (reads / comments / favorites / ratings) over a selectable range.
/// </summary>
[Microsoft.AspNetCore.Components.Route("/management/analytics/engagement")]
public class Engagement : ComponentBase, IDisposable
{
    /// <summary>
    /// Range choices in days; each value also forms its label's localization key, so 30 looks up
    /// "Analytics_Range_30".
    /// </summary>
    private static readonly int[] RangeOptions = { 7, 30, 90 };

    /// <summary>
    /// Column header keys, in the same order as the five cells each data row emits in RenderPage;
    /// the empty-state cell's colspan of 5 matches this count.
    /// </summary>
    private static readonly string[] TableHeaderKeys =
    {
        "Analytics_Explorer_ColName",
        "Analytics_Engagement_Reads",
        "Analytics_Engagement_Comments",
        "Analytics_Engagement_Favorites",
        "Analytics_Engagement_Ratings",
    };

    [Inject] private ILogger<Engagement> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = null!;
    // IAuthState drives the signed-in log breadcrumbs.
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    /// <summary>
    /// Selected range in days, used by ReloadAsync to compute the start of the window; 30 is one of
    /// RangeOptions, so the select opens on a listed choice.
    /// </summary>
    private int _rangeDays = 30;
    /// <summary>
    /// Empty until a load succeeds, and the table shows its empty-state row while it stays empty.
    /// </summary>
    private IReadOnlyList<AnalyticsCategoryEngagementDto> _rows = Array.Empty<AnalyticsCategoryEngagementDto>();
    /// <summary>
    /// Placeholder config with four empty series, so the chart has a config to render before any
    /// data arrives; BuildChart replaces it as a whole.
    /// </summary>
    private AnalyticsChartConfig _chartConfig = new(
        AnalyticsChartType.Bar,
        System.Array.Empty<string>(),
        new[]
        {
            new AnalyticsSeries("Reads", System.Array.Empty<double>()),
            new AnalyticsSeries("Comments", System.Array.Empty<double>()),
            new AnalyticsSeries("Favorites", System.Array.Empty<double>()),
            new AnalyticsSeries("Ratings", System.Array.Empty<double>()),
        });
    // Fetch-once-after-the-user-loads (see AuthorCommitment).
    private bool _loadFailed;
    /// <summary>
    /// Marks that the initial load has been started, not that it finished.
    /// </summary>
    private bool _initialLoadDone;
    /// <summary>
    /// Bumped on every ReloadAsync; a response is applied only if the value captured for it still
    /// equals this field.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// Sets the browser title and hands RenderPage to AuthGate as its child content, together with
    /// the policy name and the test id for the denied case.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, "Engagement analytics — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(3);
        builder.AddComponentParameter(4, "Policy", "Analytics.View");
        builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers restart at 0 because this is a separate render fragment; the numbers inside
    /// the loops repeat on each pass, as Blazor expects for loop bodies.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-page os-page");
        builder.AddAttribute(2, "data-testid", "management-analytics-engagement-page");

        // Header: title + range picker.
        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "analytics-page__header");
        builder.OpenElement(5, "h1");
        builder.AddAttribute(6, "class", "analytics-page__title");
        builder.AddContent(7, L["Analytics_Engagement_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "analytics-page__range");
        builder.OpenElement(10, "label");
        builder.AddContent(11, L["Analytics_Range_Label"].Value);
        builder.OpenElement(12, "select");
        builder.AddAttribute(13, "class", "os-input");
        // Manual two-way binding: the value is formatted from _rangeDays, the onchange binder
        // parses the chosen option back to an int and calls OnRangeChangedAsync, and
        // SetUpdatesAttributeName marks value as the attribute that event updates.
        builder.AddAttribute(14, "value", BindConverter.FormatValue(_rangeDays));
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, OnRangeChangedAsync, _rangeDays));
        builder.SetUpdatesAttributeName("value");
        foreach (var days in RangeOptions)
        {
            builder.OpenElement(16, "option");
            builder.AddAttribute(17, "value", days.ToString(CultureInfo.InvariantCulture));
            builder.AddContent(18, L[$"Analytics_Range_{days}"].Value);
            builder.CloseElement();
        }
        builder.CloseElement(); // select
        builder.CloseElement(); // label
        builder.CloseElement(); // div.analytics-page__range
        builder.CloseElement(); // header

        builder.OpenComponent<AnalyticsHubNav>(19);
        builder.CloseComponent();

        // The error strip appears only after a failed load; its retry button calls ReloadAsync,
        // which clears the flag before fetching again.
        if (_loadFailed)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "analytics-page__error-strip");
            builder.AddAttribute(22, "aria-live", "polite");
            builder.OpenElement(23, "strong");
            builder.AddContent(24, L["Admin_LoadFailed_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(25, "span");
            builder.AddContent(26, L["Admin_LoadFailed_Body"].Value);
            builder.CloseElement();
            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "class", "os-btn os-btn-outline");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddContent(31, L["Admin_RetryButton"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "analytics-engagement__grid");

        builder.OpenComponent<AnalyticsChart>(34);
        builder.AddComponentParameter(35, "ElementId", "engagement-by-category");
        builder.AddComponentParameter(36, "Title", L["Analytics_Engagement_Title"].Value);
        builder.AddComponentParameter(37, "Caption", L["Analytics_Engagement_Chart_Caption"].Value);
        builder.AddComponentParameter(38, "CaptionTestId", "engagement-by-category-caption");
        builder.AddComponentParameter(39, "Config", _chartConfig);
        builder.CloseComponent();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "analytics-engagement__table-wrap");

        builder.OpenComponent<AnalyticsCaption>(42);
        builder.AddComponentParameter(43, "Text", L["Analytics_Engagement_Table_Caption"].Value);
        builder.AddComponentParameter(44, "TestId", "engagement-table-caption");
        builder.CloseComponent();

        builder.OpenElement(45, "table");
        builder.AddAttribute(46, "class", "analytics-engagement__table");

        builder.OpenElement(47, "thead");
        builder.OpenElement(48, "tr");
        foreach (var key in TableHeaderKeys)
        {
            builder.OpenElement(49, "th");
            builder.AddContent(50, L[key].Value);
            builder.CloseElement();
        }
        builder.CloseElement(); // tr
        builder.CloseElement(); // thead

        builder.OpenElement(51, "tbody");
        // With no rows a single cell spans all five columns, which also covers the time before the
        // first load completes.
        if (_rows.Count == 0)
        {
            builder.OpenElement(52, "tr");
            builder.OpenElement(53, "td");
            builder.AddAttribute(54, "colspan", "5");
            builder.AddAttribute(55, "class", "analytics-engagement__empty");
            builder.AddContent(56, L["Analytics_Explorer_Empty"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            foreach (var row in _rows)
            {
                // One row per category, in the order the API returned them, matching the chart's
                // label order.
                builder.OpenElement(57, "tr");
                builder.OpenElement(58, "td");
                builder.AddContent(59, row.CategoryName);
                builder.CloseElement();
                builder.OpenElement(60, "td");
                builder.AddContent(61, row.Reads);
                builder.CloseElement();
                builder.OpenElement(62, "td");
                builder.AddContent(63, row.Comments);
                builder.CloseElement();
                builder.OpenElement(64, "td");
                builder.AddContent(65, row.Favorites);
                builder.CloseElement();
                builder.OpenElement(66, "td");
                builder.AddContent(67, row.Ratings);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement(); // tbody
        builder.CloseElement(); // table
        builder.CloseElement(); // div.analytics-engagement__table-wrap
        builder.CloseElement(); // div.analytics-engagement__grid
        builder.CloseElement(); // div.analytics-page
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, since the event may fire
    /// outside it; the resulting render runs OnAfterRenderAsync, which can then start the first
    /// load. The returned task is discarded.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Detaches the handler so the auth service stops calling into this component after it is
    /// removed.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The load waits until after the first render and only runs when signed in, and
        // _initialLoadDone stops a second fetch.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // Set before the await because ReloadAsync re-renders while the fetch is in flight,
            // and those renders would otherwise pass this check and start more loads. firstRender
            // is not consulted, so any render after sign-in can start the first load.
            _initialLoadDone = true;
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Receives the int parsed by the select's binder and refetches at once for the new range.
    /// </summary>
    private async Task OnRangeChangedAsync(int days)
    {
        _rangeDays = days;
        await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        // Diagnostic breadcrumb (see AuthorCommitment.ReloadAsync).
        bool wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Engagement analytics load — fetching data signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart,
            AuthState.CurrentUser?.Sub);
        // Clears the error and re-renders straight away, so the error strip disappears while the
        // new request runs.
        _loadFailed = false;
        StateHasChanged();
        try
        {
            // The window ends now in UTC and reaches back _rangeDays days; with 30 selected, from
            // is exactly 30 days before to.
            var to = DateTime.UtcNow;
            var from = to.AddDays(-_rangeDays);
            // Captured before the await, so a range change or retry made during this request
            // raises _loadVersion and this request's rows are dropped.
            var version = ++_loadVersion;
            var rows = await Api.GetAnalyticsEngagementByCategoryAsync(from, to);
            // A result from an older request is ignored when a newer one has started.
            if (version == _loadVersion)
            {
                BuildChart(rows);
            }
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            // Log + telemetry capture so the stack is kept.
            Logger.LogError(
                ex,
                "Engagement analytics load — failed signedIn={SignedIn} sub={Sub}",
                wasLoggedInAtStart,
                AuthState.CurrentUser?.Sub);
            // Telemetry receives the sign-in state and subject as they stood, with "(none)" when
            // there is no current user.
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
            {
                ["page"] = "/management/analytics/engagement",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
            });
            // The tick count in the Id gives each failure's toast a different id.
            Toast.Show(new ToastNotification(
                Id: $"engagement-analytics-load-failed-{DateTime.UtcNow.Ticks}",
                Title: L["Admin_LoadFailed_Title"].Value,
                Body: L["Admin_LoadFailed_Body"].Value,
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            // Single final re-render after both the success and the
            // catch path have settled state.
            StateHasChanged();
        }
    }

    // Grouped bar chart, one series per engagement metric across
    // categories. Single source of truth: the table reads from the same
    // `_rows` cache so the two views cannot drift.
    private void BuildChart(IReadOnlyList<AnalyticsCategoryEngagementDto> rows)
    {
        // Rows are stored only here, so the table and the chart always change together from one
        // response.
        _rows = rows;
        // One label per row, in row order, lining up by index with each series' values.
        IReadOnlyList<string> labels = rows.Select(r => r.CategoryName).ToList();
        // Series names sourced from `Analytics_Engagement_*` so the
        // legend labels are translatable.
        IReadOnlyList<AnalyticsSeries> series = new[]
        {
            new AnalyticsSeries(
                L["Analytics_Engagement_Reads"].Value,
                rows.Select(r => (double)r.Reads).ToList()),
            new AnalyticsSeries(
                L["Analytics_Engagement_Comments"].Value,
                rows.Select(r => (double)r.Comments).ToList()),
            new AnalyticsSeries(
                L["Analytics_Engagement_Favorites"].Value,
                rows.Select(r => (double)r.Favorites).ToList()),
            new AnalyticsSeries(
                L["Analytics_Engagement_Ratings"].Value,
                rows.Select(r => (double)r.Ratings).ToList()),
        };
        // A new config instance each time, passed to AnalyticsChart as its Config parameter on the
        // next render.
        _chartConfig = new AnalyticsChartConfig(AnalyticsChartType.Bar, labels, series);
    }
}
