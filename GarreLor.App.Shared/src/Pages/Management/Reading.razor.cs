/*
 * Renders a reading-analytics page for signed-in users and fills its charts from four API calls
 * over a chosen day range. The render tree is built by hand: the page body goes to AuthGate as
 * child content along with the "Analytics.View" policy name, and each chart gets its config from a
 * field. After a render at which the user is signed in, the first load starts; later loads come
 * from the range select or the retry button. ReloadAsync fetches the data, and BuildCharts
 * replaces the four chart config fields and the speed value that the next render passes on. Auth
 * changes only trigger a re-render, so OnAfterRenderAsync decides when the first load happens.
 */
using System;
using System.Collections.Generic;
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

[Route("/management/analytics/reading")]
public class Reading : ComponentBase, IDisposable
{
    /// <summary>
    /// Length of the query window in days; ReloadAsync subtracts it from the current UTC time, and
    /// the select offers 7, 30 and 90.
    /// </summary>
    private int _rangeDays = 30;
    private bool _loadFailed;
    private bool _initialLoadDone;
    /// <summary>
    /// Incremented at the start of each reload, so only the most recent request may write its
    /// results into the charts.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// The charts start empty so they can render before any data arrives; the heatmap starts as a 7
    /// by 24 grid of zeros.
    /// </summary>
    private AnalyticsChartConfig _whenConfig = EmptyHeatmap();
    private AnalyticsChartConfig _platformConfig = new AnalyticsChartConfig(
        AnalyticsChartType.Donut, Array.Empty<string>(), new[]
        {
            new AnalyticsSeries("Sessions", Array.Empty<double>())
        }, Height: 300, Horizontal: false);
    private AnalyticsChartConfig _categoryConfig = new AnalyticsChartConfig(
        AnalyticsChartType.Bar, Array.Empty<string>(), new[]
        {
            new AnalyticsSeries("Pages read", Array.Empty<double>())
        }, Height: 360, Horizontal: true);
    private AnalyticsChartConfig _speedConfig = new AnalyticsChartConfig(
        AnalyticsChartType.Bar, Array.Empty<string>(), new[]
        {
            new AnalyticsSeries("Pages", Array.Empty<double>())
        }, Height: 300, Horizontal: false);

    private double _wpm;

    /// <summary>
    /// Row order for the heatmap, where a cell's Weekday of 0 lands on "Sun"; Hours yields the 24
    /// column labels "00" to "23".
    /// </summary>
    private static readonly string[] Weekdays = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
    private static readonly string[] Hours = Enumerable.Range(0, 24).Select(h => h.ToString("00")).ToArray();

    [Inject] private ILogger<Reading> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    /// <summary>
    /// Produces the same 7-row, 24-column shape that BuildCharts fills, so the heatmap's layout
    /// does not change when data loads.
    /// </summary>
    private static AnalyticsChartConfig EmptyHeatmap()
        => AnalyticsChartConfig.Heatmap(Weekdays, Hours, Enumerable.Range(0, 7).Select(_ => (IReadOnlyList<double>)new double[24]).ToList(), 320);

    /// <summary>
    /// Sequence numbers are fixed constants so the renderer can match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Reading analytics — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(3);
        builder.AddComponentParameter(4, "Policy", "Analytics.View");
        builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
        // The page body is handed over as a RenderFragment together with the policy name and the
        // test id for the denied state.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-page os-page");
        builder.AddAttribute(2, "data-testid", "management-analytics-reading-page");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "analytics-page__header");
        builder.OpenElement(5, "h1");
        builder.AddAttribute(6, "class", "analytics-page__title");
        builder.AddContent(7, L["Analytics_Reading_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "analytics-page__range");
        builder.OpenElement(10, "label");
        builder.AddContent(11, L["Analytics_Range_Label"].Value);
        builder.OpenElement(12, "select");
        builder.AddAttribute(13, "class", "os-input");
        builder.AddAttribute(14, "value", BindConverter.FormatValue(_rangeDays));
        // The binder parses the chosen option's string value into an int, stores it as the range
        // and then reloads with the new window.
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder<int>(this, async value =>
        {
            _rangeDays = value;
            await ReloadAsync();
        }, _rangeDays));
        // Tells the renderer that this binder changes the select's value attribute, so the
        // rendered value and the bound field stay in step.
        builder.SetUpdatesAttributeName("value");
        // Each option is built inside its own region, so the helper can use sequence numbers 0 to
        // 2 without clashing with this method's numbers.
        AddRangeOption(builder, 16, 7);
        AddRangeOption(builder, 17, 30);
        AddRangeOption(builder, 18, 90);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<AnalyticsHubNav>(19);
        builder.CloseComponent();

        // Shown only while the most recent load has failed; the retry button calls ReloadAsync
        // directly.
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
        builder.AddAttribute(33, "class", "analytics-reading__grid");
        AddChart(builder, 34, "reading-when", "Analytics_Reading_When", _whenConfig);
        AddChart(builder, 35, "reading-platform", "Analytics_Reading_Platform", _platformConfig);
        AddChart(builder, 36, "reading-by-category", "Analytics_Reading_ByCategory", _categoryConfig);

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "analytics-reading__kpi");
        builder.AddAttribute(39, "data-testid", "reading-speed-kpi");
        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "analytics-reading__kpi-label");
        builder.AddContent(42, L["Analytics_Reading_SpeedKpi"].Value);
        builder.CloseElement();
        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "analytics-reading__kpi-value");
        // N0 rounds to a whole number with group separators, so 212.6 shows as "213".
        builder.AddContent(45, _wpm.ToString("N0"));
        builder.AddContent(46, " ");
        builder.OpenElement(47, "small");
        builder.AddContent(48, L["Analytics_Reading_SpeedUnit"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<AnalyticsCaption>(49);
        builder.AddComponentParameter(50, "Text", L["Analytics_Reading_SpeedKpi_Caption"].Value);
        builder.AddComponentParameter(51, "TestId", "reading-speed-kpi-caption");
        builder.CloseComponent();
        builder.CloseElement();

        AddChart(builder, 52, "reading-speed", "Analytics_Reading_Speed", _speedConfig);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void AddRangeOption(RenderTreeBuilder builder, int sequence, int days)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value", days.ToString());
        // The label key is built from the day count, for example "Analytics_Range_90".
        builder.AddContent(2, L[$"Analytics_Range_{days}"].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A single title key also yields the caption key by adding "_Caption", and the caption test id
    /// adds "-caption" to the element id, so "reading-when" gets "reading-when-caption".
    /// </summary>
    private void AddChart(RenderTreeBuilder builder, int sequence, string elementId, string titleKey, AnalyticsChartConfig config)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AnalyticsChart>(0);
        builder.AddComponentParameter(1, "ElementId", elementId);
        builder.AddComponentParameter(2, "Title", L[titleKey].Value);
        builder.AddComponentParameter(3, "Caption", L[titleKey + "_Caption"].Value);
        builder.AddComponentParameter(4, "CaptionTestId", elementId + "-caption");
        builder.AddComponentParameter(5, "Config", config);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// InvokeAsync runs the re-render on the renderer's context, because the event may be raised
    /// from elsewhere; the returned task is discarded.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribes so the auth state no longer calls back into a disposed component.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The load runs after the first render at which the user is signed in, and only once; the
        // flag stops a second load.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            _initialLoadDone = true;
            await ReloadAsync();
        }
    }

    private async Task ReloadAsync()
    {
        // Captured before any await so that the log and telemetry report the sign-in state as it
        // was when the load began.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Reading analytics load — fetching data signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart, AuthState.CurrentUser?.Sub);

        // Clears the error and renders first, so the error strip goes away while the new request
        // runs.
        _loadFailed = false;
        StateHasChanged();
        try
        {
            var until = DateTime.UtcNow;
            // With a 7-day range run at noon UTC, since is noon UTC seven days earlier.
            var since = until.AddDays(-_rangeDays);
            // The version is taken before the first await; if the range changes during the calls,
            // a newer reload raises _loadVersion and this result fails the check below.
            var version = ++_loadVersion;
            // The four calls run one after another, and an exception from any of them skips
            // BuildCharts, so the charts keep their previous configs.
            var heatmap = await Api.GetAnalyticsReadingHeatmapAsync(since, until);
            var platform = await Api.GetAnalyticsPlatformMixAsync(since, until);
            var byCat = await Api.GetAnalyticsReadingByCategoryAsync(since, until);
            var speed = await Api.GetAnalyticsReadingSpeedAsync(since, until);
            // A result from an older request is ignored when a newer one has started.
            if (version == _loadVersion)
            {
                BuildCharts(heatmap, platform, byCat, speed);
            }
        }
        catch (Exception ex)
        {
            // Failure handling logs, reports to telemetry with the sign-in state from the start,
            // and shows a toast, besides turning on the error strip.
            _loadFailed = true;
            Logger.LogError(
                ex,
                "Reading analytics load — failed signedIn={SignedIn} sub={Sub}",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
            {
                ["page"] = "/management/analytics/reading",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)"
            });
            Toast.Show(new ToastNotification(
                $"reading-analytics-load-failed-{DateTime.UtcNow.Ticks}",
                L["Admin_LoadFailed_Title"], L["Admin_LoadFailed_Body"], null, Type: "error"));
        }
        finally
        {
            // Runs on success and on failure, so the page shows either the new charts or the error
            // strip.
            StateHasChanged();
        }
    }

    private void BuildCharts(
        IReadOnlyList<AnalyticsReadingHeatmapCellDto> heatmap,
        IReadOnlyList<AnalyticsPlatformSliceDto> platform,
        IReadOnlyList<AnalyticsCategoryReadingDto> byCat,
        AnalyticsReadingSpeedDto? speed)
    {
        // Rows are weekdays and columns are hours; cells the API leaves out stay 0, and a cell
        // that appears twice keeps the last count.
        var matrix = Enumerable.Range(0, 7).Select(_ => new double[24]).ToArray();
        foreach (var c in heatmap)
        {
            // Cells outside 0–6 or 0–23 are skipped rather than indexing out of bounds. For
            // example, Weekday 1 and Hour 9 with Count 5 set matrix[1][9] to 5, shown at row
            // "Mon", column "09".
            if (c.Weekday is >= 0 and < 7 && c.Hour is >= 0 and < 24)
                matrix[c.Weekday][c.Hour] = c.Count;
        }
        _whenConfig = AnalyticsChartConfig.Heatmap(Weekdays, Hours,
            matrix.Select(r => (IReadOnlyList<double>)r).ToList(), 320);

        // Labels and values come from the same list in the same order, so each slice's name lines
        // up with its session count.
        _platformConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Donut,
            platform.Select(p => p.Platform).ToList(),
            new[] { new AnalyticsSeries("Sessions", platform.Select(p => (double)p.Sessions).ToList()) },
            Height: 300, Horizontal: false);

        _categoryConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            byCat.Select(c => c.CategoryName).ToList(),
            new[] { new AnalyticsSeries("Pages read", byCat.Select(c => (double)c.PagesRead).ToList()) },
            Height: 360, Horizontal: true);

        // A null speed result gives 0 words per minute and an empty distribution chart.
        _wpm = speed?.WordsPerMinute ?? 0;
        var buckets = speed?.Distribution ?? Array.Empty<AnalyticsReadingSpeedBucketDto>();
        _speedConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            buckets.Select(b => b.Label).ToList(),
            new[] { new AnalyticsSeries("Pages", buckets.Select(b => (double)b.Count).ToList()) },
            Height: 300, Horizontal: false);
    }
}
