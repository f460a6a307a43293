/*
 * Shows a signed-in author reading analytics for a chosen time window, either for the whole
 * profile or for a scope and id taken from the query string. The render tree is written by hand,
 * and every panel draws from a chart config held in a field. ReloadAsync fetches the node and then
 * each dataset in turn, and replaces those configs. A generation counter makes a superseded load
 * stop before it writes anything. Loads are started by the first signed-in render, by
 * query-parameter changes, by the two toolbar selects and by the retry button. An auth-change
 * event re-renders the page, and that render can start the first load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Analytics;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Self-serve per-author insights. When the author has no rows in the
/// selected range the page collapses the KPI cards + charts into a single
/// <see cref="EmptyState"/> using the existing
/// <c>Profile_Insights_NoData_*</c> resources.
/// </summary>
[Route("/profile/insights")]
public class Insights : ComponentBase, IDisposable
{
    /// <summary>
    /// Services are injected before any lifecycle method runs. The null! initializers only silence
    /// nullable warnings.
    /// </summary>
    [Inject] private ILogger<Insights> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    /// <summary>Optional drill-in scope: author (default) | book | chapter | teamproject.</summary>
    [SupplyParameterFromQuery(Name = "scope")]
    public string? Scope { get; set; }

    /// <summary>Drill-in row id that pairs with <see cref="Scope"/>.</summary>
    [SupplyParameterFromQuery(Name = "id")]
    public int? Id { get; set; }

    /// <summary>
    /// Row i of the heatmap grid is labelled Weekdays[i], so a cell with Weekday 0 shows under
    /// "Sun". The order here must match the weekday numbering in the heatmap rows.
    /// </summary>
    private static readonly string[] Weekdays = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
    /// <summary>
    /// Column labels "00" to "23". For example, hour 7 becomes "07".
    /// </summary>
    private static readonly string[] Hours = Enumerable.Range(0, 24).Select(h => h.ToString("00")).ToArray();
    /// <summary>
    /// The options are strings, and the select's binder parses the chosen one back into the int
    /// _rangeDays. The default of 30 is one of these values, so the select starts on a listed
    /// option.
    /// </summary>
    private static readonly string[] RangeOptions = { "7", "30", "90" };
    /// <summary>
    /// Value is the bucket string sent to the trend request. Key is the resource looked up for the
    /// option's visible text.
    /// </summary>
    private static readonly (string Value, string Key)[] BucketOptions =
    {
        ("day", "Profile_Insights_Day"),
        ("week", "Profile_Insights_Week"),
        ("month", "Profile_Insights_Month"),
        ("year", "Profile_Insights_Year"),
    };

    /// <summary>
    /// Length of the query window: ReloadAsync sets since to this many days before now.
    /// </summary>
    private int _rangeDays = 30;
    /// <summary>
    /// Only the trend request uses this. The other panels ignore it.
    /// </summary>
    private string _bucket = "day";
    /// <summary>
    /// Set by a failed load and cleared at the start of each reload. It shows the error strip and
    /// stops ShowNoData from hiding the panels.
    /// </summary>
    private bool _loadFailed;
    /// <summary>
    /// Latch that stays false until the first signed-in render has started a load. Until then
    /// OnParametersSetAsync does not fetch.
    /// </summary>
    private bool _initialRenderDone;
    /// <summary>
    /// Bumped by every ReloadAsync call. A load whose captured number no longer matches stops
    /// before it writes any more fields, so a slow older request cannot overwrite a newer one.
    /// </summary>
    private int _loadGeneration;
    /// <summary>
    /// Null until the first node fetch succeeds. While it is null the KPI cards show zeros and the
    /// children table shows its empty row.
    /// </summary>
    private AnalyticsExplorerNodeDto? _node;
    /// <summary>
    /// Rebuilt after each node fetch. The first entry is always the profile root.
    /// </summary>
    private readonly List<(string Scope, int? Id, string Label)> _crumbs = new();
    /// <summary>
    /// Each chart starts from an empty config so it can render before data arrives. Loads replace
    /// these fields with new configs and do not change them in place.
    /// </summary>
    private AnalyticsChartConfig _whenConfig = EmptyHeatmap();
    private AnalyticsChartConfig _trendConfig = new(AnalyticsChartType.Line, Array.Empty<string>(), new[] { new AnalyticsSeries("Reads", Array.Empty<double>()) });
    private AnalyticsChartConfig _rvlConfig = new(AnalyticsChartType.Donut, Array.Empty<string>(), new[] { new AnalyticsSeries("Minutes", Array.Empty<double>()) });
    private AnalyticsChartConfig _platformConfig = new(AnalyticsChartType.Donut, Array.Empty<string>(), new[] { new AnalyticsSeries("Sessions", Array.Empty<double>()) });
    private AnalyticsChartConfig _geoConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Sessions", Array.Empty<double>()) }, 360, WideXLabels: true);
    private AnalyticsChartConfig _speedConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Pages", Array.Empty<double>()) });
    private AnalyticsChartConfig _trafficConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Sessions", Array.Empty<double>()) }, 320, WideXLabels: true);
    /// <summary>
    /// Also counts toward ShowNoData, so read-on activity alone keeps the panels visible.
    /// </summary>
    private int _readOnClicks;
    // Demographic panels.
    private AnalyticsReaderDemographicsDto? _demo;
    private AnalyticsChartConfig _genderConfig = new(AnalyticsChartType.Donut, Array.Empty<string>(), new[] { new AnalyticsSeries("Readers", Array.Empty<double>()) });
    private AnalyticsChartConfig _ageConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Readers", Array.Empty<double>()) });
    /// <summary>
    /// Both this and _followDemo are fetched with no scope or range, so drilling or changing the
    /// window fetches them again but asks for the same thing.
    /// </summary>
    private AnalyticsRatingDemographicsDto? _ratingDemo;
    private AnalyticsChartConfig _ratingGenderConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Raters", Array.Empty<double>()) });
    private AnalyticsChartConfig _ratingAgeConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Raters", Array.Empty<double>()) });
    private AnalyticsFollowDemographicsDto? _followDemo;
    private AnalyticsChartConfig _followGenderConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Followers", Array.Empty<double>()) });
    private AnalyticsChartConfig _followAgeConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[] { new AnalyticsSeries("Followers", Array.Empty<double>()) });

    /// <summary>
    /// A 7×24 grid of zeros, the same shape that BuildPanels produces from real cells.
    /// </summary>
    private static AnalyticsChartConfig EmptyHeatmap()
        => AnalyticsChartConfig.Heatmap(Weekdays, Hours, Enumerable.Range(0, 7).Select(_ => (IReadOnlyList<double>)new double[24]).ToList(), 320);

    /// <summary>
    /// A missing or empty scope query value means the profile root.
    /// </summary>
    private string CurrentScope => string.IsNullOrEmpty(Scope) ? "author" : Scope!;

    /// <summary>
    /// The empty state applies only at the profile root, after a node has loaded without a failure,
    /// with zero reads, finishes, sessions and read-on clicks and no children. Before the first
    /// load _node is null, so cards showing zeros render instead. A drilled scope with no data also
    /// keeps its cards and charts.
    /// </summary>
    private bool ShowNoData
        => !_loadFailed
        && CurrentScope == "author"
        && _node is not null
        && _node.Metrics.Reads == 0
        && _node.Metrics.Finishes == 0
        && _node.Metrics.UniqueSessions == 0
        && _readOnClicks == 0
        && _node.Children.Count == 0;

    /// <summary>
    /// Sequence numbers are fixed constants so the renderer's diff can match frames between
    /// renders. Each helper below opens a region, so its own numbering can restart at 0 without
    /// clashing with these.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The browser title is the localized page title followed by a fixed suffix.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(0, L["Profile_Insights_Title"].Value);
            title.AddMarkupContent(1, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "analytics-page");
        builder.AddAttribute(4, "data-testid", "profile-insights-page");
        // Signed out, only the login prompt renders. OnAfterRenderAsync also checks sign-in, so no
        // data is requested.
        if (!AuthState.IsLoggedIn)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "profile-insights-page__unauthenticated");
            builder.OpenComponent<LoginPrompt>(7);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<PageHero>(8);
            builder.AddComponentParameter(9, "Title", L["Profile_Insights_Title"].Value);
            builder.CloseComponent();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "os-page__content");
            RenderToolbar(builder, 12);
            // The strip sits above whatever content is still showing. A failed reload does not
            // clear earlier results, so the previous load's panels stay visible under it.
            if (_loadFailed)
                RenderErrorStrip(builder, 13);

            if (ShowNoData)
            {
                builder.OpenComponent<EmptyState>(14);
                builder.AddComponentParameter(15, "Title", L["Profile_Insights_NoData_Title"].Value);
                builder.AddComponentParameter(16, "Description", L["Profile_Insights_NoData_Body"].Value);
                builder.CloseComponent();
            }
            else
            {
                RenderKpis(builder, 17);
                RenderCharts(builder, 18);
                // A null _demo counts as disabled, so the demographics section is hidden until a
                // demographics response with Enabled set arrives.
                if (_demo?.Enabled ?? false)
                    RenderDemographics(builder, 19);
                RenderChildren(builder, 20);
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the range select, the bucket select and the breadcrumb trail, all inside one region
    /// so their sequence numbers start at 0.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "analytics-page__range");

        builder.OpenElement(4, "label");
        builder.AddContent(5, L["Profile_Insights_Range"].Value);
        builder.OpenElement(6, "select");
        builder.AddAttribute(7, "class", "os-input");
        // The value is formatted through BindConverter, and the binder parses the chosen option
        // back into an int. SetUpdatesAttributeName marks "value" as changed by the browser, so
        // the renderer keeps it in step with the field.
        builder.AddAttribute(8, "value", BindConverter.FormatValue(_rangeDays));
        // On change the field is updated first, then ReloadAsync runs, so the new window is used
        // for the fetch.
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, async (int value) =>
        {
            _rangeDays = value;
            await ReloadAsync();
        }, _rangeDays));
        builder.SetUpdatesAttributeName("value");
        // Every option reuses sequences 10 to 12. Blazor allows that inside a loop and diffs the
        // options by position.
        foreach (var days in RangeOptions)
        {
            builder.OpenElement(10, "option");
            builder.AddAttribute(11, "value", days);
            builder.AddContent(12, days);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "label");
        builder.AddContent(14, L["Profile_Insights_Granularity"].Value);
        builder.OpenElement(15, "select");
        builder.AddAttribute(16, "class", "os-input");
        builder.AddAttribute(17, "value", BindConverter.FormatValue(_bucket));
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, async (string value) =>
        {
            _bucket = value;
            await ReloadAsync();
        }, _bucket));
        builder.SetUpdatesAttributeName("value");
        foreach (var option in BucketOptions)
        {
            builder.OpenElement(19, "option");
            builder.AddAttribute(20, "value", option.Value);
            builder.AddContent(21, L[option.Key].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "nav");
        builder.AddAttribute(23, "class", "analytics-explorer__crumbs");
        builder.AddAttribute(24, "aria-label", "Drill path");
        // Only the last crumb is plain text, and every earlier one is a link. For scope=book&id=5
        // the trail is a root link to /profile/insights, a separator, then the text "book". At the
        // root the single crumb is plain text.
        for (var i = 0; i < _crumbs.Count; i++)
        {
            var crumb = _crumbs[i];
            if (i == _crumbs.Count - 1)
            {
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "analytics-explorer__crumb analytics-explorer__crumb--current");
                builder.AddContent(27, crumb.Label);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(28, "a");
                builder.AddAttribute(29, "class", "analytics-explorer__crumb");
                builder.AddAttribute(30, "href", DrillHref(crumb.Scope, crumb.Id));
                builder.AddContent(31, crumb.Label);
                builder.CloseElement();
                // A separator follows each linked crumb only, so none trails the current one.
                builder.AddMarkupContent(32, "<span class=\"analytics-explorer__crumb-sep\" aria-hidden=\"true\">›</span>");
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderErrorStrip(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section analytics-page__error-strip");
        builder.AddAttribute(2, "aria-live", "polite");
        builder.OpenElement(3, "strong");
        builder.AddContent(4, L["Admin_LoadFailed_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddContent(6, L["Admin_LoadFailed_Body"].Value);
        builder.CloseElement();
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "os-btn os-btn-outline");
        builder.AddAttribute(9, "type", "button");
        // Retry calls the same ReloadAsync, which clears the failure flag before it fetches.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        builder.AddContent(11, L["Admin_RetryButton"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderKpis(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "analytics-explorer__cards");
        // Each metric falls back to zero while no node has loaded.
        RenderCard(builder, 4, L["Analytics_Explorer_Reads"].Value, _node?.Metrics.Reads ?? 0L);
        RenderCard(builder, 5, L["Analytics_Explorer_UniqueReaders"].Value, _node?.Metrics.UniqueSessions ?? 0);
        // Dwell is shown as minutes or hours through FormatDwell, not as raw milliseconds.
        RenderCard(builder, 6, L["Analytics_Explorer_Dwell"].Value, FormatDwell(_node?.Metrics.DwellMs ?? 0L));
        RenderCard(builder, 7, L["Analytics_Explorer_Finishes"].Value, _node?.Metrics.Finishes ?? 0);
        // Words per minute is rounded to a whole number with group separators.
        RenderCard(builder, 8, L["Analytics_Explorer_Wpm"].Value, (_node?.Metrics.WordsPerMinute ?? 0d).ToString("N0"));
        // Only the read-on card gets a data-testid.
        RenderCard(builder, 9, L["Profile_Insights_ReadOn"].Value, _readOnClicks, "insights-readon");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The value is taken as object, so numbers and preformatted strings both go through
    /// AddContent's own formatting. The data-testid attribute is written only when a testId is
    /// given.
    /// </summary>
    private static void RenderCard(RenderTreeBuilder builder, int sequence, string label, object value, string? testId = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-explorer__card");
        if (testId is not null)
            builder.AddAttribute(2, "data-testid", testId);
        builder.OpenElement(3, "span");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "strong");
        builder.AddContent(6, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lays out the seven activity charts in one grid. Each gets a fixed test id and the current
    /// config field.
    /// </summary>
    private void RenderCharts(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "profile-insights__grid");
        RenderChart(builder, 4, "insights-when", L["Profile_Insights_When"].Value, _whenConfig);
        RenderChart(builder, 5, "insights-trend", L["Profile_Insights_Trend"].Value, _trendConfig);
        RenderChart(builder, 6, "insights-rvl", L["Profile_Insights_ReadVsListen"].Value, _rvlConfig);
        RenderChart(builder, 7, "insights-platform", L["Profile_Insights_Platform"].Value, _platformConfig);
        RenderChart(builder, 8, "insights-geo", L["Profile_Insights_Geo"].Value, _geoConfig);
        RenderChart(builder, 9, "insights-speed", L["Profile_Insights_Speed"].Value, _speedConfig);
        RenderChart(builder, 10, "insights-traffic", L["Profile_Insights_TrafficSource"].Value, _trafficConfig);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows the demographic charts and the coverage notes. It is only called when _demo is
    /// non-null and Enabled, and the _demo! below relies on that.
    /// </summary>
    private void RenderDemographics(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "os-page__section-heading");
        builder.AddContent(4, L["Profile_Insights_Demographics"].Value);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "profile-insights__grid");
        RenderChart(builder, 7, "insights-gender", L["Profile_Insights_Gender"].Value, _genderConfig);
        RenderChart(builder, 8, "insights-age", L["Profile_Insights_Age"].Value, _ageConfig);
        RenderChart(builder, 9, "insights-rating-gender", L["Profile_Insights_RatingByGender"].Value, _ratingGenderConfig);
        RenderChart(builder, 10, "insights-rating-age", L["Profile_Insights_RatingByAge"].Value, _ratingAgeConfig);
        RenderChart(builder, 11, "insights-follow-gender", L["Profile_Insights_FollowByGender"].Value, _followGenderConfig);
        RenderChart(builder, 12, "insights-follow-age", L["Profile_Insights_FollowByAge"].Value, _followAgeConfig);
        builder.CloseElement();
        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "profile-insights__demo-coverage");
        // The known-reader count is passed as a format argument to the localized coverage string.
        builder.AddContent(15, L["Profile_Insights_DemoCoverage", _demo!.KnownReaders].Value);
        builder.CloseElement();
        // The suppressed-readers note appears only when the count is above zero.
        if (_demo.SuppressedReaders > 0)
        {
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "profile-insights__demo-suppressed");
            builder.AddContent(18, L["Profile_Insights_DemoSuppressed", _demo.SuppressedReaders].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps one AnalyticsChart in a div that carries the test id. The chart's ElementId comes from
    /// that id, so "insights-when" becomes "insights-when-chart-v2", which keeps element ids
    /// distinct as long as the test ids are.
    /// </summary>
    private static void RenderChart(RenderTreeBuilder builder, int sequence, string testId, string title, AnalyticsChartConfig config)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "data-testid", testId);
        builder.OpenComponent<AnalyticsChart>(2);
        builder.AddComponentParameter(3, "ElementId", testId + "-chart-v2");
        builder.AddComponentParameter(4, "Title", title);
        builder.AddComponentParameter(5, "Config", config);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lists the current node's children with reads and dwell. With no node or no children, one row
    /// spanning all three columns shows the empty message.
    /// </summary>
    private void RenderChildren(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "os-page__section-heading");
        builder.AddContent(4, L["Analytics_Explorer_Children"].Value);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "analytics-explorer__table-wrap");
        builder.OpenElement(7, "table");
        builder.AddAttribute(8, "class", "analytics-explorer__table");

        builder.OpenElement(9, "thead");
        builder.OpenElement(10, "tr");
        builder.OpenElement(11, "th");
        builder.AddContent(12, L["Analytics_Explorer_ColName"].Value);
        builder.CloseElement();
        builder.OpenElement(13, "th");
        builder.AddContent(14, L["Analytics_Explorer_Reads"].Value);
        builder.CloseElement();
        builder.OpenElement(15, "th");
        builder.AddContent(16, L["Analytics_Explorer_Dwell"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "tbody");
        if (_node is null || _node.Children.Count == 0)
        {
            builder.OpenElement(18, "tr");
            builder.OpenElement(19, "td");
            builder.AddAttribute(20, "colspan", "3");
            builder.AddAttribute(21, "class", "analytics-explorer__empty");
            builder.AddContent(22, L["Analytics_Explorer_Empty"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            foreach (var child in _node.Children)
            {
                builder.OpenElement(23, "tr");
                builder.OpenElement(24, "td");
                // Children of scope "page" are plain text. Every other scope links to a drill-in
                // of this same page.
                if (child.Scope == "page")
                {
                    builder.AddContent(25, child.Label);
                }
                else
                {
                    builder.OpenElement(26, "a");
                    builder.AddAttribute(27, "href", DrillHref(child.Scope, child.Id));
                    builder.AddContent(28, child.Label);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(29, "td");
                builder.AddContent(30, child.Reads);
                builder.CloseElement();
                builder.OpenElement(31, "td");
                builder.AddContent(32, FormatDwell(child.DwellMs));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// The event may be raised outside the renderer's synchronization context, so the re-render is
    /// marshalled through InvokeAsync. Its task is discarded.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribes so the auth state no longer holds a reference to a disposed page.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    /// <summary>
    /// Data is fetched only after the first render at which the author is signed in. The flag makes
    /// sure this first load runs once, and it also lets OnParametersSetAsync know that later
    /// parameter changes should refetch.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The check runs after every render, not just the first, so a sign-in that finishes later
        // still triggers the first load exactly once.
        if (AuthState.IsLoggedIn && !_initialRenderDone)
        {
            _initialRenderDone = true;
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Query changes from drill links, such as a new scope or id, arrive here and refetch. Before
    /// the first load the call is skipped and OnAfterRenderAsync does the fetch instead.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_initialRenderDone && AuthState.IsLoggedIn)
            await ReloadAsync();
    }

    /// <summary>
    /// For example, ("book", 12) gives "/profile/insights?scope=book&amp;id=12", ("chapter", null)
    /// gives "/profile/insights?scope=chapter", and "author" gives the bare path, which
    /// CurrentScope reads as the root.
    /// </summary>
    private string DrillHref(string scope, int? id)
        => scope == "author"
            ? "/profile/insights"
            : "/profile/insights?scope=" + scope + (id.HasValue ? $"&id={id.Value}" : string.Empty);

    /// <summary>
    /// Milliseconds become minutes, and from 60 minutes up the value is shown in hours with one
    /// decimal. For example, 5,400,000 ms is 90 min, shown as "1.5 h", and 1,800,000 ms is shown as
    /// "30 min". The N formats follow the current culture.
    /// </summary>
    private static string FormatDwell(long ms)
    {
        var minutes = ms / 60_000d;
        return minutes >= 60 ? $"{minutes / 60:N1} h" : $"{minutes:N0} min";
    }

    /// <summary>
    /// Fetches every dataset for the current scope, id and window one at a time, and updates the
    /// fields as they arrive. After each await it compares its generation with _loadGeneration and
    /// stops if a newer load has started.
    /// </summary>
    private async Task ReloadAsync()
    {
        // Sign-in state is captured before any await, so the failure log can compare it with the
        // state when the error happens.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        var generation = ++_loadGeneration;
        _loadFailed = false;
        // Re-renders at once so a visible error strip disappears as soon as the retry starts.
        StateHasChanged();

        // The window ends now in UTC. With _rangeDays of 30 it covers the preceding 30 days.
        var until = DateTime.UtcNow;
        var since = until.AddDays(-_rangeDays);

        try
        {
            // The node comes first, and the crumbs are rebuilt right after it, so the trail
            // matches the node even if a later request fails.
            var node = await Api.GetAuthorInsightsNodeAsync(CurrentScope, Id, since, until);
            if (generation != _loadGeneration) return;
            _node = node;
            BuildCrumbs();
            // These six requests run one after another, and their results are checked once before
            // any panel is replaced, so the six charts update together.
            var heatmap = await Api.GetAuthorInsightsHeatmapAsync(CurrentScope, Id, since, until);
            var trend = await Api.GetAuthorInsightsTrendAsync(CurrentScope, Id, _bucket, since, until);
            var rvl = await Api.GetAuthorInsightsReadVsListenAsync(CurrentScope, Id, since, until);
            var platform = await Api.GetAuthorInsightsPlatformMixAsync(CurrentScope, Id, since, until);
            var geo = await Api.GetAuthorInsightsGeoAsync(CurrentScope, Id, since, until);
            var speed = await Api.GetAuthorInsightsReadingSpeedAsync(CurrentScope, Id, since, until);
            if (generation != _loadGeneration) return;
            BuildPanels(heatmap, trend, rvl, platform, geo, speed);
            // The remaining datasets are applied one by one. If one of them throws, the fields
            // already set keep this load's values, and the rest keep the previous load's.
            var readOnClicks = await Api.GetAuthorInsightsReadOnAsync(CurrentScope, Id, since, until);
            if (generation != _loadGeneration) return;
            _readOnClicks = readOnClicks;
            var traffic = await Api.GetAuthorInsightsTrafficSourceAsync(CurrentScope, Id, since, until);
            if (generation != _loadGeneration) return;
            _trafficConfig = new AnalyticsChartConfig(
                AnalyticsChartType.Bar,
                traffic.Select(t => t.Source).ToList(),
                new[] { new AnalyticsSeries("Sessions", traffic.Select(t => (double)t.Sessions).ToList()) },
                320,
                WideXLabels: true);
            var demo = await Api.GetAuthorInsightsDemographicsAsync(CurrentScope, Id, since, until);
            if (generation != _loadGeneration) return;
            _demo = demo;
            // The rating and follow demographics take no scope, id or window.
            var ratingDemo = await Api.GetAuthorInsightsRatingDemographicsAsync();
            if (generation != _loadGeneration) return;
            _ratingDemo = ratingDemo;
            // Profile-level only (no filter).
            var followDemo = await Api.GetAuthorInsightsFollowDemographicsAsync();
            if (generation != _loadGeneration) return;
            _followDemo = followDemo;
            BuildDemographicPanels();
        }
        catch (Exception ex)
        {
            // A failure from a superseded load is ignored, so it shows no error and writes no log.
            if (generation != _loadGeneration) return;
            _loadFailed = true;
            // The log records the sign-in state from the start of the load and the subject read at
            // the moment of failure.
            Logger.LogError(ex,
                "Author insights load — failed scope={Scope} id={Id} signedIn={SignedIn} sub={Sub}",
                CurrentScope, Id, wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
            {
                ["page"] = "/profile/insights",
                ["scope"] = CurrentScope,
                ["id"] = Id?.ToString() ?? "(none)",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
            });
            // The ticks make each toast id distinct, so repeated failures raise separate toasts.
            Toast.Show(new ToastNotification(
                Id: $"profile-insights-load-failed-{DateTime.UtcNow.Ticks}",
                Title: L["Admin_LoadFailed_Title"].Value,
                Body: L["Admin_LoadFailed_Body"].Value,
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            // Runs on every exit, including the early returns above, so whatever was applied
            // before the stop gets rendered.
            StateHasChanged();
        }
    }

    /// <summary>
    /// The trail is at most two entries deep: the localized root, plus one entry labelled with the
    /// raw scope string when drilled in.
    /// </summary>
    private void BuildCrumbs()
    {
        _crumbs.Clear();
        _crumbs.Add(("author", null, L["Profile_Insights_Root"].Value));
        var s = CurrentScope;
        if (s != "author")
            _crumbs.Add((s, Id, s));
    }

    /// <summary>
    /// Turns the six activity responses into new chart configs. Null read-vs-listen or speed
    /// responses become zero or empty charts.
    /// </summary>
    private void BuildPanels(
        IReadOnlyList<AnalyticsReadingHeatmapCellDto> heatmap,
        IReadOnlyList<AnalyticsReadingTrendPointDto> trend,
        AnalyticsReadVsListenDto rvl,
        IReadOnlyList<AnalyticsPlatformSliceDto> platform,
        IReadOnlyList<AnalyticsCountrySliceDto> geo,
        AnalyticsReadingSpeedDto speed)
    {
        // Reading when
        var grid = Enumerable.Range(0, 7).Select(_ => new double[24]).ToArray();
        // When two cells share a weekday and hour, the later one overwrites the earlier.
        foreach (var cell in heatmap)
        {
            // The uint casts reject negative values as well as values that are too large. Weekday
            // -1 becomes a huge unsigned number and fails the < 7 test, so out-of-range cells are
            // skipped instead of throwing.
            if ((uint)cell.Weekday < 7 && (uint)cell.Hour < 24)
                grid[cell.Weekday][cell.Hour] = cell.Count;
        }
        _whenConfig = AnalyticsChartConfig.Heatmap(Weekdays, Hours, grid.Select(r => (IReadOnlyList<double>)r).ToList(), 320);

        // Trend
        _trendConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Line,
            trend.Select(p => p.BucketStart.ToString("yyyy-MM-dd")).ToList(),
            new[] { new AnalyticsSeries("Reads", trend.Select(p => (double)p.Reads).ToList()) });

        // Read vs listen (minutes)
        var readMin = (rvl?.ReadingMs ?? 0) / 60_000d;
        var listenMin = (rvl?.ListeningMs ?? 0) / 60_000d;
        _rvlConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Donut,
            new[] { L["Profile_Insights_Reading"].Value, L["Profile_Insights_Listening"].Value },
            new[] { new AnalyticsSeries("Minutes", new double[] { readMin, listenMin }) });

        // Platform + geo
        _platformConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Donut,
            platform.Select(p => p.Platform).ToList(),
            new[] { new AnalyticsSeries("Sessions", platform.Select(p => (double)p.Sessions).ToList()) });
        _geoConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            geo.Select(g => g.CountryCode).ToList(),
            new[] { new AnalyticsSeries("Sessions", geo.Select(g => (double)g.Sessions).ToList()) },
            360,
            WideXLabels: true);

        // Reading speed distribution
        var dist = speed?.Distribution ?? Array.Empty<AnalyticsReadingSpeedBucketDto>();
        _speedConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            dist.Select(b => b.Label).ToList(),
            new[] { new AnalyticsSeries("Pages", dist.Select(b => (double)b.Count).ToList()) });
    }

    /// <summary>Localized label for a raw gender bucket; unknown values pass through.</summary>
    private string GenderLabel(string raw) => raw switch
    {
        "Female" => L["Profile_Insights_Gender_Female"].Value,
        "Male" => L["Profile_Insights_Gender_Male"].Value,
        "NonBinary" => L["Profile_Insights_Gender_NonBinary"].Value,
        "PreferNotToSay" => L["Profile_Insights_Gender_PreferNotToSay"].Value,
        _ => raw,
    };

    /// <summary>
    /// Builds the six demographic charts from the three stored responses. A null response gives
    /// empty charts. Gender labels are localized through GenderLabel, and age labels are shown as
    /// received.
    /// </summary>
    private void BuildDemographicPanels()
    {
        var gender = _demo?.Gender ?? Array.Empty<AnalyticsDemographicBucketDto>();
        _genderConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Donut,
            gender.Select(b => GenderLabel(b.Label)).ToList(),
            new[] { new AnalyticsSeries("Readers", gender.Select(b => (double)b.Readers).ToList()) });
        var ages = _demo?.AgeBands ?? Array.Empty<AnalyticsDemographicBucketDto>();
        _ageConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            ages.Select(b => b.Label).ToList(),
            new[] { new AnalyticsSeries("Readers", ages.Select(b => (double)b.Readers).ToList()) });

        // Ratings cross-tab panels.
        var ratingGender = _ratingDemo?.ByGender ?? Array.Empty<AnalyticsRatingBucketDto>();
        _ratingGenderConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            ratingGender.Select(b => GenderLabel(b.Label)).ToList(),
            new[] { new AnalyticsSeries("Raters", ratingGender.Select(b => (double)b.Raters).ToList()) });
        var ratingAge = _ratingDemo?.ByAge ?? Array.Empty<AnalyticsRatingBucketDto>();
        _ratingAgeConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            ratingAge.Select(b => b.Label).ToList(),
            new[] { new AnalyticsSeries("Raters", ratingAge.Select(b => (double)b.Raters).ToList()) });

        // Follower cross-tab panels.
        var followGender = _followDemo?.ByGender ?? Array.Empty<AnalyticsDemographicBucketDto>();
        _followGenderConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            followGender.Select(b => GenderLabel(b.Label)).ToList(),
            new[] { new AnalyticsSeries("Readers", followGender.Select(b => (double)b.Readers).ToList()) });
        var followAge = _followDemo?.ByAge ?? Array.Empty<AnalyticsDemographicBucketDto>();
        _followAgeConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            followAge.Select(b => b.Label).ToList(),
            new[] { new AnalyticsSeries("Readers", followAge.Select(b => (double)b.Readers).ToList()) });
    }
}
