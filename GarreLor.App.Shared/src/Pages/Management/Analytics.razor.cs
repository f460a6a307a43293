/*
 * Renders a management analytics dashboard for a chosen window of 7, 30 or 90 days, wrapped in an
 * AuthGate that is given the "Analytics.View" policy. The page holds KPI tiles, staff-traffic
 * stats, three charts and a top-stories table. The render tree is built by hand, and repeated
 * fragments go through helper methods that open their own regions. After the user is signed in,
 * the first render calls ReloadAsync once. ReloadAsync fetches four API results into fields and
 * then calls BuildCharts, which turns them into the chart configs that BuildPage reads. The range
 * select and the Retry button both call ReloadAsync again, and auth-change events trigger
 * re-renders so the first load can start.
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

[Route("/management/analytics")]
public class Analytics : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare, value-less attribute to each element this class renders, so styles scoped
    /// by this identifier still match the hand-built markup.
    /// </summary>
    private const string CssScope = "b-3jat9q1d6h";

    [Inject] private ILogger<Analytics> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Must equal one of the option values (7, 30, 90) for the select to show a matching choice;
    /// ReloadAsync reads it to set the start of the query window.
    /// </summary>
    private int _rangeDays = 30;
    /// <summary>
    /// Starts true, so the first renders show only the loading text and no tiles, charts or table
    /// until a load finishes, whether it succeeds or fails.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Kept separate from _loading: it stays true through a retry until a load fully succeeds, so
    /// the error strip and the loading text can show together.
    /// </summary>
    private bool _loadFailed;
    private AnalyticsOverviewDto? _overview;
    private List<AnalyticsDailyPointDto> _visits = new();
    private List<AnalyticsTopStoryDto> _topStories = new();
    private AnalyticsPremiumSplitDto? _split;

    /// <summary>
    /// Placeholder configs, so each AnalyticsChart gets a config before any data arrives. After a
    /// failed load they keep their last values, because BuildCharts runs only on success.
    /// </summary>
    private AnalyticsChartConfig _visitsConfig = EmptyArea();
    private AnalyticsChartConfig _topStoriesConfig = EmptyBar();
    private AnalyticsChartConfig _splitConfig = EmptyDonut();

    /// <summary>
    /// Set once and never reset, so later reloads go only through the range select or Retry.
    /// </summary>
    private bool _initialLoadDone;

    /// <summary>
    /// The page body goes to the gate as a method-group RenderFragment, together with the policy
    /// name and the test id for its denied state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Analytics — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(3);
        builder.AddComponentParameter(4, "Policy", "Analytics.View");
        builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each sequence number marks one fixed source position, and the diff relies on this. Every
    /// table row in the loop reuses 104–118, so rows have no keys and are matched by position.
    /// </summary>
    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-page os-page");
        builder.AddAttribute(2, "data-testid", "management-analytics-page");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "header");
        builder.AddAttribute(5, "class", "analytics-page__header");
        builder.AddAttribute(6, CssScope);
        builder.OpenElement(7, "h1");
        builder.AddAttribute(8, "class", "analytics-page__title");
        builder.AddAttribute(9, CssScope);
        builder.AddContent(10, L["Analytics_Overview_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "analytics-page__range");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "label");
        builder.AddAttribute(15, CssScope);
        builder.AddContent(16, L["Analytics_Range_Label"].Value);
        builder.AddContent(17, " ");
        builder.OpenElement(18, "select");
        builder.AddAttribute(19, "class", "os-input");
        // The value is formatted from _rangeDays. CreateBinder parses the changed string back to
        // int and passes it on, so picking "90" calls OnRangeChangedAsync(90).
        builder.AddAttribute(20, "value", BindConverter.FormatValue(_rangeDays));
        builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, new Func<int, Task>(OnRangeChangedAsync), _rangeDays));
        // Tells the renderer that onchange updates the "value" attribute, so the browser's current
        // selection is not overwritten when the page re-renders.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(22, CssScope);
        // Each option gets its own sequence number, because AddRangeOption opens a region whose
        // inner numbers restart at 0.
        AddRangeOption(builder, 23, "7", "Analytics_Range_7");
        AddRangeOption(builder, 24, "30", "Analytics_Range_30");
        AddRangeOption(builder, 25, "90", "Analytics_Range_90");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<AnalyticsHubNav>(26);
        builder.CloseComponent();

        // Shown above the data sections whenever the last load failed. It does not replace them,
        // so the tiles may still show values from an earlier fetch.
        if (_loadFailed)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "analytics-page__error-strip");
            builder.AddAttribute(29, "aria-live", "polite");
            builder.AddAttribute(30, CssScope);
            builder.OpenElement(31, "strong");
            builder.AddAttribute(32, CssScope);
            builder.AddContent(33, L["Admin_LoadFailed_Title"].Value);
            builder.CloseElement();
            builder.AddContent(34, " ");
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, CssScope);
            builder.AddContent(37, L["Admin_LoadFailed_Body"].Value);
            builder.CloseElement();
            builder.AddContent(38, " ");
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "os-btn os-btn-outline");
            builder.AddAttribute(41, "type", "button");
            // Retry calls ReloadAsync directly; it does not go back through the first-load flag.
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddAttribute(43, CssScope);
            builder.AddContent(44, L["Admin_RetryButton"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // While a load is running, only this paragraph shows in place of every data section.
        if (_loading)
        {
            builder.OpenElement(45, "p");
            builder.AddAttribute(46, "class", "analytics-page__loading");
            builder.AddAttribute(47, CssScope);
            builder.AddContent(48, L["Analytics_Loading"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(49, "p");
            builder.AddAttribute(50, "class", "analytics-page__coverage-note");
            builder.AddAttribute(51, "data-testid", "analytics-human-coverage-caveat");
            builder.AddAttribute(52, CssScope);
            builder.AddContent(53, L["Analytics_HumanCoverageCaveat"].Value);
            builder.AddContent(54, " ");
            builder.OpenElement(55, "a");
            builder.AddAttribute(56, "href", "/management/analytics/audience");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, L["Analytics_Audience_Verification_Title"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(59, "section");
            builder.AddAttribute(60, "class", "analytics-tiles");
            builder.AddAttribute(61, CssScope);
            // When _overview is null, each value is null and the tile's value div is left empty.
            // Dwell is the exception: it falls back to 0 and shows "0s".
            AddTile(builder, 62, "kpi-visits", "Analytics_Overview_Visits", _overview?.TotalVisits.ToString("N0"), "Analytics_Overview_Visits_Caption");
            AddTile(builder, 63, "kpi-sessions", "Analytics_Overview_Sessions", _overview?.UniqueSessions.ToString("N0"), "Analytics_Overview_Sessions_Caption");
            AddTile(builder, 64, "kpi-users", "Analytics_Overview_Users", _overview?.UniqueUsers.ToString("N0"), "Analytics_Overview_Users_Caption");
            AddTile(builder, 65, "kpi-dwell", "Analytics_Overview_Dwell", FormatDwell(_overview?.DwellMs ?? 0), "Analytics_Overview_Dwell_Caption");
            AddTile(builder, 66, "kpi-finished", "Analytics_Overview_Finished", _overview?.FinishedStories.ToString("N0"), "Analytics_Overview_Finished_Caption");
            AddTile(builder, 67, "kpi-pages", "Analytics_Overview_Pages", _overview?.PagesRead.ToString("N0"), "Analytics_Overview_Pages_Caption");
            builder.CloseElement();

            builder.OpenElement(68, "section");
            builder.AddAttribute(69, "class", "analytics-staff");
            builder.AddAttribute(70, "data-testid", "analytics-staff-traffic");
            builder.AddAttribute(71, CssScope);
            builder.OpenElement(72, "h2");
            builder.AddAttribute(73, "class", "analytics-staff__title");
            builder.AddAttribute(74, CssScope);
            builder.AddContent(75, L["Analytics_Overview_Staff_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(76, "p");
            builder.AddAttribute(77, "class", "analytics-staff__lede");
            builder.AddAttribute(78, CssScope);
            builder.AddContent(79, L["Analytics_Overview_Staff_Lede"].Value);
            builder.CloseElement();
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "analytics-staff__split");
            builder.AddAttribute(82, CssScope);
            AddStaffStat(builder, 83, "kpi-staff-sessions", _overview?.StaffSessions.ToString("N0"), "Analytics_Overview_StaffSessions", "Analytics_Overview_StaffSessions_Caption");
            AddStaffStat(builder, 84, "kpi-staff-visits", _overview?.StaffVisits.ToString("N0"), "Analytics_Overview_StaffVisits", "Analytics_Overview_StaffVisits_Caption");
            // Uses the "0.#" format: 1 staff session out of 3 gives 33.333…, shown as "33.3%"; 12
            // out of 48 gives "25%".
            AddStaffStat(builder, 85, "kpi-staff-share", StaffSessionSharePercent.ToString("0.#") + "%", "Analytics_Overview_StaffShare", "Analytics_Overview_StaffShare_Caption");
            builder.CloseElement();
            builder.CloseElement();

            AddChart(builder, 86, "overview-visits", "Analytics_VisitsPerDay", "Analytics_VisitsPerDay_Caption", "overview-visits-caption", _visitsConfig);
            AddChart(builder, 87, "overview-top-stories", "Analytics_TopStories", "Analytics_TopStories_Caption", "overview-top-stories-caption", _topStoriesConfig);

            builder.OpenElement(88, "section");
            builder.AddAttribute(89, "class", "analytics-chart");
            builder.AddAttribute(90, CssScope);
            AddCaption(builder, 91, "Analytics_TopStories_Table_Caption", "overview-top-stories-table-caption");
            builder.OpenElement(92, "table");
            builder.AddAttribute(93, "class", "analytics-table");
            builder.AddAttribute(94, CssScope);
            builder.OpenElement(95, "thead");
            builder.AddAttribute(96, CssScope);
            builder.OpenElement(97, "tr");
            builder.AddAttribute(98, CssScope);
            AddHeaderCell(builder, 99, "Analytics_TopStories_Col_Story");
            AddHeaderCell(builder, 100, "Analytics_TopStories_Col_Views");
            AddHeaderCell(builder, 101, "Analytics_TopStories_Col_Finishes");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(102, "tbody");
            builder.AddAttribute(103, CssScope);
            // Rows keep the order the API returned, with up to 10 stories per the request in
            // ReloadAsync. Each title links to the story's slug path.
            foreach (var s in _topStories)
            {
                builder.OpenElement(104, "tr");
                builder.AddAttribute(105, "data-testid", "top-story-row");
                builder.AddAttribute(106, CssScope);
                builder.OpenElement(107, "td");
                builder.AddAttribute(108, CssScope);
                builder.OpenElement(109, "a");
                builder.AddAttribute(110, "href", $"/stories/{s.Slug}");
                builder.AddAttribute(111, CssScope);
                builder.AddContent(112, s.Title);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(113, "td");
                builder.AddAttribute(114, CssScope);
                builder.AddContent(115, s.Views.ToString("N0"));
                builder.CloseElement();
                builder.OpenElement(116, "td");
                builder.AddAttribute(117, CssScope);
                builder.AddContent(118, s.Finishes.ToString("N0"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The donut reads _splitConfig, whose labels are always Premium, Free and Anonymous,
            // in that order.
            AddChart(builder, 119, "overview-audience", "Analytics_AudienceMix", "Analytics_AudienceMix_Caption", "overview-audience-caption", _splitConfig);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Opening a region lets the inner sequence numbers start again at 0 without clashing with the
    /// caller's numbers; all the Add* helpers rely on this.
    /// </summary>
    private void AddRangeOption(RenderTreeBuilder builder, int sequence, string value, string labelKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value", value);
        builder.AddAttribute(2, CssScope);
        builder.AddContent(3, L[labelKey].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The caption's test id comes from the tile's test id, so "kpi-visits" gives
    /// "kpi-visits-caption". A null value renders no text.
    /// </summary>
    private void AddTile(RenderTreeBuilder builder, int sequence, string testId, string labelKey, string? value, string captionKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-tile");
        builder.AddAttribute(2, "data-testid", testId);
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "analytics-tile__label");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, L[labelKey].Value);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "analytics-tile__value");
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, value);
        builder.CloseElement();
        AddCaption(builder, 12, captionKey, $"{testId}-caption");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same layout rule as AddTile, but the value comes before the label, and the caption uses the
    /// "-caption" suffix in the same way.
    /// </summary>
    private void AddStaffStat(RenderTreeBuilder builder, int sequence, string testId, string? value, string labelKey, string captionKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-staff__stat");
        builder.AddAttribute(2, "data-testid", testId);
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "analytics-staff__stat-value");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.AddContent(8, " ");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "analytics-staff__stat-label");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, L[labelKey].Value);
        builder.CloseElement();
        builder.AddContent(13, " ");
        AddCaption(builder, 14, captionKey, $"{testId}-caption");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string labelKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "th");
        builder.AddAttribute(1, CssScope);
        builder.AddContent(2, L[labelKey].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Can be nested inside another helper's region, as in AddTile at sequence 12, because its own
    /// region keeps its numbers separate.
    /// </summary>
    private void AddCaption(RenderTreeBuilder builder, int sequence, string textKey, string testId)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AnalyticsCaption>(0);
        builder.AddComponentParameter(1, "Text", L[textKey].Value);
        builder.AddComponentParameter(2, "TestId", testId);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Forwards the localized title and caption along with the config. A new config instance from
    /// BuildCharts is what gives the chart new data.
    /// </summary>
    private void AddChart(RenderTreeBuilder builder, int sequence, string elementId, string titleKey, string captionKey, string captionTestId, AnalyticsChartConfig config)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AnalyticsChart>(0);
        builder.AddComponentParameter(1, "ElementId", elementId);
        builder.AddComponentParameter(2, "Title", L[titleKey].Value);
        builder.AddComponentParameter(3, "Caption", L[captionKey].Value);
        builder.AddComponentParameter(4, "CaptionTestId", captionTestId);
        builder.AddComponentParameter(5, "Config", config);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The range is stored before reloading because ReloadAsync reads _rangeDays to compute the
    /// window.
    /// </summary>
    private Task OnRangeChangedAsync(int value)
    {
        _rangeDays = value;
        return ReloadAsync();
    }

    /// <summary>
    /// Guards against dividing by zero: a null overview or zero sessions gives 0. Otherwise, 5
    /// staff sessions out of 40 unique sessions gives 12.5. The "?? 1" fallback is never reached,
    /// because the zero check already covers a null overview.
    /// </summary>
    private double StaffSessionSharePercent =>
        (_overview?.UniqueSessions ?? 0) == 0
            ? 0d
            : ((_overview?.StaffSessions ?? 0) * 100d) / (_overview?.UniqueSessions ?? 1);

    /// <summary>
    /// Integer division truncates to one unit: 59_999 ms gives "59s", 90_000 gives "1m", and
    /// 7_200_000 gives "2h".
    /// </summary>
    private static string FormatDwell(long ms)
    {
        if (ms < 60_000) return $"{ms / 1000}s";
        if (ms < 3_600_000) return $"{ms / 60_000}m";
        return $"{ms / 3_600_000}h";
    }

    /// <summary>
    /// The chart type, height and flag arguments match those in BuildCharts, so after a load only
    /// the labels and values change.
    /// </summary>
    private static AnalyticsChartConfig EmptyArea() => new(AnalyticsChartType.Area, Array.Empty<string>(), new[] { new AnalyticsSeries("Visits", Array.Empty<double>()) }, 280, false, false);

    private static AnalyticsChartConfig EmptyBar() => new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Views", Array.Empty<double>()) }, 320, false, true);

    /// <summary>
    /// Holds three zero values that line up with the three fixed labels, matching the shape
    /// BuildCharts produces.
    /// </summary>
    private static AnalyticsChartConfig EmptyDonut() => new(AnalyticsChartType.Donut, new[] { "Premium", "Free", "Anonymous" }, new[] { new AnalyticsSeries("Sessions", new double[3]) }, 300, false, false);

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// StateHasChanged is sent through InvokeAsync because the event may be raised outside the
    /// renderer's context. The returned task is discarded, not awaited.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribes from the same handler added in OnInitialized, so the auth state stops calling
    /// into a disposed component.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The initial load runs after the first render at which the user is signed in, and only
        // once; the flag prevents a repeated load, and range changes and Retry go through
        // ReloadAsync directly.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // The flag is set before the await. ReloadAsync's own StateHasChanged calls cause more
            // after-render passes while the load runs, and those passes must not start a second
            // load.
            _initialLoadDone = true;
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Captures the sign-in state at the start for logs and telemetry, fetches four datasets over
    /// one shared window, then either rebuilds the charts or records the failure. The finally block
    /// always clears the loading flag and re-renders.
    /// </summary>
    private async Task ReloadAsync()
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation("Analytics load — fetching data signedIn={SignedIn} sub={Sub}", wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
        _loading = true;
        // Renders the loading text before the awaits begin, so a reload hides stale data right
        // away.
        StateHasChanged();
        try
        {
            // One window is used for all four calls. With _rangeDays = 7, since is exactly seven
            // 24-hour days before until, in UTC.
            var until = DateTime.UtcNow;
            var since = until.AddDays(-_rangeDays);
            // The calls run one after another. If a later one throws, the fields assigned earlier
            // keep their new values while the rest keep their old ones.
            _overview = await Api.GetAnalyticsOverviewAsync(since, until);
            _visits = (await Api.GetAnalyticsVisitsByDayAsync(since, until)).ToList();
            _topStories = (await Api.GetAnalyticsTopStoriesAsync(since, until, 10)).ToList();
            _split = await Api.GetAnalyticsPremiumSplitAsync(since, until);

            // Cleared only after all four calls succeed, and before BuildCharts reads the new
            // fields.
            _loadFailed = false;
            BuildCharts();
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            Logger.LogError(ex, "Analytics load — failed signedIn={SignedIn} sub={Sub}", wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            // Besides the page path, the telemetry records the sign-in flag from the start of the
            // load. The user id, however, is read again here, after the failure.
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
            {
                ["page"] = "/management/analytics",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
            });
            // The id includes the current tick count, so each failure makes a distinct toast id.
            Toast.Show(new ToastNotification(
                $"analytics-load-failed-{DateTime.UtcNow.Ticks}",
                L["Admin_LoadFailed_Title"],
                L["Admin_LoadFailed_Body"],
                null,
                "error"));
        }
        finally
        {
            // Runs on both success and failure, so the page never stays on the loading text after
            // a load ends.
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds labels and values from the same list in the same order, so index i pairs one label
    /// with one value. For example, a day's visits appear under its "MMM d" label, formatted in the
    /// current culture.
    /// </summary>
    private void BuildCharts()
    {
        _visitsConfig = new AnalyticsChartConfig(AnalyticsChartType.Area,
            _visits.Select(v => v.Day.ToString("MMM d")).ToList(),
            new[] { new AnalyticsSeries("Visits", _visits.Select(v => (double)v.Visits).ToList()) },
            280, false, false);

        // Story titles become the bar labels and view counts the values; finish counts appear only
        // in the table.
        _topStoriesConfig = new AnalyticsChartConfig(AnalyticsChartType.Bar,
            _topStories.Select(s => s.Title).ToList(),
            new[] { new AnalyticsSeries("Views", _topStories.Select(s => (double)s.Views).ToList()) },
            320, false, true);

        // Values follow the fixed order Premium, Free, Anonymous. A null _split gives three zeros,
        // the same as EmptyDonut.
        _splitConfig = new AnalyticsChartConfig(AnalyticsChartType.Donut,
            new[] { "Premium", "Free", "Anonymous" },
            new[] { new AnalyticsSeries("Sessions", new double[] {
                _split?.PremiumSessions ?? 0, _split?.FreeSessions ?? 0, _split?.AnonymousSessions ?? 0 }) },
            300, false, false);
    }
}
