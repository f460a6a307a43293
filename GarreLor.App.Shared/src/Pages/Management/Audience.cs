/*
 * Renders a management analytics page behind an "Analytics.View" authorization gate. It shows a
 * platform-mix donut chart, a per-country bar chart, a bot-traffic summary with a per-bot table,
 * and a verification breakdown, all for a 7, 30 or 90 day window. ReloadAsync fetches the data and
 * stores it in fields that the render methods read on the next render. A load starts from
 * OnAfterRenderAsync once the user is signed in, from the range selector, or from the retry
 * button. A generation counter lets only the newest load write results, so a slower, older request
 * is dropped. Sign-in changes arrive through an event subscribed in OnInitialized and removed in
 * Dispose; they only trigger a re-render, which can then start the first load.
 */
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
/// Audience hub — platform mix, geo, bot-traffic split and verification breakdown.
/// The range filter matches the main analytics hubs.
/// </summary>
[Route("/management/analytics/audience")]
public class Audience : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to every element this page emits so that scoped stylesheet
    /// selectors keyed on it apply. An element built without it would not pick up those styles.
    /// </summary>
    private const string CssScope = "b-64o5cipnsz";

    [Inject]
    private ILogger<Audience> Logger { get; set; } = default!;
    [Inject]
    private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject]
    private IToastService Toast { get; set; } = default!;
    [Inject]
    private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject]
    private IAuthState AuthState { get; set; } = default!;
    [Inject]
    private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Window length in days, bound two-way to the range select. The default of 30 equals one of
    /// the option values, so the select shows a matching choice before any change.
    /// </summary>
    private int _rangeDays = 30;
    /// <summary>
    /// Incremented by each ReloadAsync call. A load keeps its own number and, after each await,
    /// compares it with this field to tell whether a newer load has started since.
    /// </summary>
    private int _loadGeneration;
    private bool _loadFailed;
    /// <summary>
    /// Set to true the first time a signed-in render starts a load, so later renders do not start
    /// the automatic load again.
    /// </summary>
    private bool _initialLoadDone;
    /// <summary>
    /// Both stay null until a load stores them, and the sections show their empty messages while
    /// null. A failed load does not clear them, so earlier values stay on screen.
    /// </summary>
    private AnalyticsBotTrafficDto? _botTraffic;
    private AnalyticsVerificationDto? _verification;
    /// <summary>
    /// Starts true so the "no geo data" message shows before the first load completes.
    /// </summary>
    private bool _geoEmpty = true;
    /// <summary>
    /// Placeholder with no categories and an empty series, so the chart can render before data
    /// arrives. BuildCharts replaces this whole object rather than changing it, which hands the
    /// chart a new Config reference on the next render.
    /// </summary>
    private AnalyticsChartConfig _platformConfig = new(
        AnalyticsChartType.Donut,
        Array.Empty<string>(),
        new[] { new AnalyticsSeries("Sessions", Array.Empty<double>()) },
        Height: 300,
        Stacked: false,
        Horizontal: false);
    private AnalyticsChartConfig _geoConfig = new(
        AnalyticsChartType.Bar,
        Array.Empty<string>(),
        new[] { new AnalyticsSeries("Sessions", Array.Empty<double>()) },
        Height: 360,
        Stacked: false,
        Horizontal: true);

    /// <summary>
    /// Sets the page title, then passes BuildPageContent to AuthGate as its child content, together
    /// with the policy name and the test id for the denied state.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Audience analytics — GarreLor")));
        __builder.CloseComponent();

        __builder.OpenComponent<AuthGate>(4);
        __builder.AddComponentParameter(5, "Policy", "Analytics.View");
        __builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        __builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPageContent);
        __builder.CloseComponent();
    }

    /// <summary>
    /// Builds the header with the range selector, the hub navigation, the error strip when the last
    /// load failed, the two-chart grid, and then the bot and verification sections. Sequence
    /// numbers are fixed literals because the renderer matches frames by sequence when diffing, so
    /// each source position must keep its own number.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "analytics-page os-page");
        builder.AddAttribute(10, "data-testid", "management-analytics-audience-page");
        builder.AddAttribute(11, CssScope);

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, "class", "analytics-page__header");
        builder.AddAttribute(14, CssScope);
        builder.OpenElement(15, "h1");
        builder.AddAttribute(16, "class", "analytics-page__title");
        builder.AddAttribute(17, CssScope);
        builder.AddContent(18, L["Analytics_Audience_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "analytics-page__range");
        builder.AddAttribute(22, CssScope);
        builder.OpenElement(23, "label");
        builder.AddAttribute(24, CssScope);
        builder.AddContent(25, L["Analytics_Range_Label"].Value);
        builder.OpenElement(27, "select");
        builder.AddAttribute(28, "class", "os-input");
        // The select's value is the formatted _rangeDays. CreateBinder parses the chosen option's
        // string back to an int and passes it to OnRangeChangedAsync; for example, picking the "7"
        // option sets _rangeDays to 7 and reloads.
        builder.AddAttribute(29, "value", BindConverter.FormatValue(_rangeDays));
        builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, OnRangeChangedAsync, _rangeDays));
        // Tells the renderer that the onchange handler updates the "value" attribute, so the
        // browser's current selection is treated as the attribute's value during diffing.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(31, CssScope);
        builder.OpenElement(32, "option");
        builder.AddAttribute(33, "value", "7");
        builder.AddAttribute(34, CssScope);
        builder.AddContent(35, L["Analytics_Range_7"].Value);
        builder.CloseElement();
        builder.OpenElement(37, "option");
        builder.AddAttribute(38, "value", "30");
        builder.AddAttribute(39, CssScope);
        builder.AddContent(40, L["Analytics_Range_30"].Value);
        builder.CloseElement();
        builder.OpenElement(42, "option");
        builder.AddAttribute(43, "value", "90");
        builder.AddAttribute(44, CssScope);
        builder.AddContent(45, L["Analytics_Range_90"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<AnalyticsHubNav>(47);
        builder.CloseComponent();

        // The strip appears only while _loadFailed is true. The charts below it still render with
        // whatever configs the last successful load produced.
        if (_loadFailed)
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "analytics-page__error-strip");
            builder.AddAttribute(50, "aria-live", "polite");
            builder.AddAttribute(51, CssScope);
            builder.OpenElement(52, "strong");
            builder.AddAttribute(53, CssScope);
            builder.AddContent(54, L["Admin_LoadFailed_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, L["Admin_LoadFailed_Body"].Value);
            builder.CloseElement();
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "class", "os-btn os-btn-outline");
            builder.AddAttribute(62, "type", "button");
            // Retry runs the same ReloadAsync as a range change, and that call clears _loadFailed
            // at its start.
            builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddAttribute(64, CssScope);
            builder.AddContent(65, L["Admin_RetryButton"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "analytics-audience__grid");
        builder.AddAttribute(68, CssScope);
        builder.OpenComponent<AnalyticsChart>(69);
        builder.AddComponentParameter(70, "ElementId", "audience-platform");
        builder.AddComponentParameter(71, "Title", L["Analytics_Audience_Platform"].Value);
        builder.AddComponentParameter(72, "Caption", L["Analytics_Audience_Platform_Caption"].Value);
        builder.AddComponentParameter(73, "CaptionTestId", "audience-platform-caption");
        builder.AddComponentParameter(74, "Config", _platformConfig);
        builder.CloseComponent();
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, CssScope);
        builder.OpenComponent<AnalyticsChart>(78);
        builder.AddComponentParameter(79, "ElementId", "audience-geo");
        builder.AddComponentParameter(80, "Title", L["Analytics_Audience_Geo"].Value);
        builder.AddComponentParameter(81, "Caption", L["Analytics_Audience_Geo_Caption"].Value);
        builder.AddComponentParameter(82, "CaptionTestId", "audience-geo-caption");
        builder.AddComponentParameter(83, "Config", _geoConfig);
        builder.CloseComponent();
        // The empty-geo message is shown under the chart, not in place of it, so the chart still
        // renders with an empty config.
        if (_geoEmpty)
        {
            builder.OpenElement(84, "p");
            builder.AddAttribute(85, "class", "analytics-audience__geo-empty");
            builder.AddAttribute(86, CssScope);
            builder.AddContent(87, L["Analytics_Audience_GeoEmpty"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        BuildBotTrafficSection(builder);
        BuildVerificationSection(builder);

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the section in a region at sequence 89, which gives its frames their own numbering
    /// space starting at 0. With no bot-traffic data it shows an empty message; otherwise it shows
    /// three stats and, if any bots were reported, a per-bot table.
    /// </summary>
    private void BuildBotTrafficSection(RenderTreeBuilder builder)
    {
        builder.OpenRegion(89);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "analytics-bots");
        builder.AddAttribute(2, "data-testid", "analytics-bot-traffic");
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "analytics-bots__title");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, L["Analytics_Audience_Bots_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "analytics-bots__lede");
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, L["Analytics_Audience_Bots_Lede"].Value);
        builder.CloseElement();

        // Reads the field once into a local so that every branch below renders from the same
        // object.
        var traffic = _botTraffic;
        if (traffic == null)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "analytics-bots__empty");
            builder.AddAttribute(14, "data-testid", "analytics-bot-traffic-empty");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, L["Analytics_Audience_Bots_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "analytics-bots__split");
            builder.AddAttribute(19, CssScope);
            // "N0" formats with group separators and no decimals in the current culture; for
            // example, 12345 becomes "12,345" under en-US.
            AddStat(builder, 20, "analytics-bot-human-sessions", traffic.HumanSessions.ToString("N0"),
                "Analytics_Audience_Bots_HumanSessions", "Analytics_Audience_Bots_HumanSessions_Caption",
                "analytics-bot-human-sessions-caption");
            AddStat(builder, 21, "analytics-bot-bot-sessions", traffic.BotSessions.ToString("N0"),
                "Analytics_Audience_Bots_BotSessions", "Analytics_Audience_Bots_BotSessions_Caption",
                "analytics-bot-bot-sessions-caption");
            // "0.#" keeps at most one decimal and drops a trailing zero, so a share of 33.333
            // shows as "33.3%" and a share of 50 shows as "50%".
            AddStat(builder, 22, "analytics-bot-share", BotSharePercent.ToString("0.#") + "%",
                "Analytics_Audience_Bots_Share", "Analytics_Audience_Bots_Share_Caption",
                "analytics-bot-share-caption");
            builder.CloseElement();

            // An empty bot list still shows the human/bot split above; only the table is replaced
            // by the "none" message.
            if (traffic.Bots.Count == 0)
            {
                builder.OpenElement(23, "p");
                builder.AddAttribute(24, "class", "analytics-bots__empty");
                builder.AddAttribute(25, CssScope);
                builder.AddContent(26, L["Analytics_Audience_Bots_None"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "analytics-bots__table-wrap");
                builder.AddAttribute(29, CssScope);
                builder.OpenElement(30, "table");
                builder.AddAttribute(31, "class", "analytics-bots__table");
                builder.AddAttribute(32, CssScope);
                builder.OpenElement(33, "thead");
                builder.AddAttribute(34, CssScope);
                builder.OpenElement(35, "tr");
                builder.AddAttribute(36, CssScope);
                builder.OpenElement(37, "th");
                builder.AddAttribute(38, "scope", "col");
                builder.AddAttribute(39, CssScope);
                builder.AddContent(40, L["Analytics_Audience_Bots_ColBot"].Value);
                builder.CloseElement();
                builder.OpenElement(41, "th");
                builder.AddAttribute(42, "scope", "col");
                builder.AddAttribute(43, "class", "analytics-bots__num");
                builder.AddAttribute(44, CssScope);
                builder.AddContent(45, L["Analytics_Audience_Bots_ColSessions"].Value);
                builder.CloseElement();
                builder.OpenElement(46, "th");
                builder.AddAttribute(47, "scope", "col");
                builder.AddAttribute(48, "class", "analytics-bots__num");
                builder.AddAttribute(49, CssScope);
                builder.AddContent(50, L["Analytics_Audience_Bots_ColVisits"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(51, "tbody");
                builder.AddAttribute(52, CssScope);
                // Each row reuses sequences 53–66, which is valid because they come from the same
                // source position. With no key set, rows are matched by their position in the list
                // when the list changes.
                foreach (var bot in traffic.Bots)
                {
                    builder.OpenElement(53, "tr");
                    builder.AddAttribute(54, "data-testid", "analytics-bot-row");
                    builder.AddAttribute(55, CssScope);
                    builder.OpenElement(56, "td");
                    builder.AddAttribute(57, CssScope);
                    builder.AddContent(58, bot.BotName);
                    builder.CloseElement();
                    builder.OpenElement(59, "td");
                    builder.AddAttribute(60, "class", "analytics-bots__num");
                    builder.AddAttribute(61, CssScope);
                    builder.AddContent(62, bot.Sessions.ToString("N0"));
                    builder.CloseElement();
                    builder.OpenElement(63, "td");
                    builder.AddAttribute(64, "class", "analytics-bots__num");
                    builder.AddAttribute(65, CssScope);
                    builder.AddContent(66, bot.Visits.ToString("N0"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses the same layout and classes as the bot section inside its own region at sequence 214.
    /// It shows an empty message when no verification data has loaded, and otherwise shows four
    /// counts and a coverage note.
    /// </summary>
    private void BuildVerificationSection(RenderTreeBuilder builder)
    {
        builder.OpenRegion(214);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "analytics-bots");
        builder.AddAttribute(2, "data-testid", "analytics-verification-breakdown");
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "analytics-bots__title");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, L["Analytics_Audience_Verification_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "analytics-bots__lede");
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, L["Analytics_Audience_Verification_Lede"].Value);
        builder.CloseElement();

        var verification = _verification;
        if (verification == null)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "analytics-bots__empty");
            builder.AddAttribute(14, "data-testid", "analytics-verification-empty");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, L["Analytics_Audience_Verification_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "analytics-bots__split");
            builder.AddAttribute(19, CssScope);
            AddStat(builder, 20, "analytics-verification-confirmed-sessions", verification.ConfirmedHumanSessions.ToString("N0"),
                "Analytics_Audience_Verification_ConfirmedHumanSessions",
                "Analytics_Audience_Verification_ConfirmedHumanSessions_Caption",
                "analytics-verification-confirmed-sessions-caption");
            AddStat(builder, 21, "analytics-verification-confirmed-visits", verification.ConfirmedHumanVisits.ToString("N0"),
                "Analytics_Audience_Verification_ConfirmedHumanVisits",
                "Analytics_Audience_Verification_ConfirmedHumanVisits_Caption",
                "analytics-verification-confirmed-visits-caption");
            AddStat(builder, 22, "analytics-verification-total-sessions", verification.TotalNonCrawlerSessions.ToString("N0"),
                "Analytics_Audience_Verification_TotalNonCrawlerSessions",
                "Analytics_Audience_Verification_TotalNonCrawlerSessions_Caption",
                "analytics-verification-total-sessions-caption");
            AddStat(builder, 23, "analytics-verification-total-visits", verification.TotalNonCrawlerVisits.ToString("N0"),
                "Analytics_Audience_Verification_TotalNonCrawlerVisits",
                "Analytics_Audience_Verification_TotalNonCrawlerVisits_Caption",
                "analytics-verification-total-visits-caption");
            builder.CloseElement();

            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "analytics-bots__lede");
            builder.AddAttribute(26, "data-testid", "analytics-verification-coverage-note");
            builder.AddAttribute(27, CssScope);
            // When a coverage start date exists, it is formatted as yyyy-MM-dd and passed as the
            // format argument of the localized note. A null date shows the "not started" text
            // instead.
            if (verification.CoverageStartUtc is DateTime coverageStart)
            {
                builder.AddContent(28, L["Analytics_Audience_Verification_CoverageNote", coverageStart.ToString("yyyy-MM-dd")].Value);
            }
            else
            {
                builder.AddContent(29, L["Analytics_Audience_Verification_CoverageNotStarted"].Value);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Opens a region at the caller's sequence so that this helper's inner numbers 0–14 do not
    /// collide with the caller's frames. Each section passes distinct sequences (20–23) for its
    /// stats. The value arrives already formatted, while the label and caption are localizer keys
    /// resolved here.
    /// </summary>
    private void AddStat(
        RenderTreeBuilder builder,
        int sequence,
        string testId,
        string value,
        string labelKey,
        string captionKey,
        string captionTestId)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-bots__stat");
        builder.AddAttribute(2, "data-testid", testId);
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "analytics-bots__stat-value");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "analytics-bots__stat-label");
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, L[labelKey].Value);
        builder.CloseElement();
        builder.OpenComponent<AnalyticsCaption>(12);
        builder.AddComponentParameter(13, "Text", L[captionKey].Value);
        builder.AddComponentParameter(14, "TestId", captionTestId);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The range must be stored before reloading because ReloadAsync reads _rangeDays to compute
    /// the start of the window.
    /// </summary>
    private Task OnRangeChangedAsync(int value)
    {
        _rangeDays = value;
        return ReloadAsync();
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// The event may be raised outside the renderer's synchronization context, so StateHasChanged
    /// is marshalled through InvokeAsync. The returned task is discarded. No data is loaded here;
    /// the resulting render runs OnAfterRenderAsync, and that method decides whether to load.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing stops the auth state from calling back into this component after it has been
    /// removed.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    /// <summary>
    /// Loads after the first render at which the user is signed in rather than in OnInitialized;
    /// _initialLoadDone stops a second load.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This check runs after every render, not only the first one, because sign-in can finish
        // later. The firstRender flag is not used for this reason.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
    {
            // The flag is set before awaiting because ReloadAsync itself calls StateHasChanged,
            // and without the flag the renders it triggers would start another load.
            _initialLoadDone = true;
            await ReloadAsync();
        }
    }

    private async Task ReloadAsync()
    {
        // Captures the sign-in state at the start of the load so that the log, telemetry and error
        // context describe that moment.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        // Claims a new generation, which makes any load already in flight stale.
        var generation = ++_loadGeneration;
        Logger.LogInformation(
            "Audience analytics load — fetching data signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart,
            AuthState.CurrentUser?.Sub);
        // Clears the error and re-renders right away, so the error strip disappears while the new
        // load runs.
        _loadFailed = false;
        StateHasChanged();

        try
    {
            // All four requests share the same window. For example, with _rangeDays at 30 the
            // window runs from 30 days before now up to now.
            var until = DateTime.UtcNow;
            var since = until.AddDays(-_rangeDays);

            // The requests run one after another. Platform and geo results stay in locals until
            // BuildCharts, while bot traffic is stored before the verification call. So if the
            // verification call throws, the bot section shows new data while the charts keep their
            // previous configs.
            var platform = await Api.GetAnalyticsPlatformMixAsync(since, until);
            var geo = await Api.GetAnalyticsGeoByCountryAsync(since, until);
            var botTraffic = await Api.GetAnalyticsBotTrafficAsync(since, until);
            // If a newer load started during the awaits, this one returns without writing state.
            // The finally block still re-renders.
            if (generation != _loadGeneration)
            {
                return;
            }
            _botTraffic = botTraffic;
            var verification = await Api.GetAnalyticsVerificationBreakdownAsync(since, until);
            if (generation != _loadGeneration)
            {
                return;
            }
            _verification = verification;
            BuildCharts(platform, geo);
        }
        catch (Exception ex)
    {
            // A failure from a stale load is ignored so that it cannot mark a newer load as
            // failed.
            if (generation != _loadGeneration)
            {
                return;
            }
            _loadFailed = true;
            Logger.LogError(
                ex,
                "Audience analytics load — failed signedIn={SignedIn} sub={Sub}",
                wasLoggedInAtStart,
                AuthState.CurrentUser?.Sub);
            // Awaited before the toast appears. The subject falls back to "(none)" when there is
            // no current user.
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>(StringComparer.Ordinal)
    {
                ["page"] = "/management/analytics/audience",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
            });
            // The tick count makes each toast id unique, so repeated failures produce separate
            // notifications.
            Toast.Show(new ToastNotification(
                $"audience-analytics-load-failed-{DateTime.UtcNow.Ticks}",
                L["Admin_LoadFailed_Title"],
                L["Admin_LoadFailed_Body"],
                null, "error"));
        }
        finally
    {
            // Runs after success, failure and stale returns alike, so every path ends with a
            // render of the current state.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Computes the bot share as a percentage of all sessions: bot / (bot + human) × 100. For
    /// example, 25 bot and 75 human sessions give 25.0. It returns 0 when no data is loaded or when
    /// both counts are zero, which avoids dividing by zero. The cast makes the division
    /// floating-point.
    /// </summary>
    private double BotSharePercent
    {
        get
    {
            var t = _botTraffic;
            if (t == null)
    {
                return 0d;
            }
            var total = t.BotSessions + t.HumanSessions;
            return total == 0 ? 0d : (double)t.BotSessions * 100.0 / total;
        }
    }

    /// <summary>
    /// Rebuilds both chart configs from the fetched slices, keeping categories and values in the
    /// same order so that index i of each refers to the same slice. For example, slices (A, 120)
    /// and (B, 30) become categories [A, B] with values [120, 30].
    /// </summary>
    private void BuildCharts(
        IReadOnlyList<AnalyticsPlatformSliceDto> platform,
        IReadOnlyList<AnalyticsCountrySliceDto> geo)
    {
        _platformConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Donut,
            Categories: platform.Select(p => p.Platform).ToList(),
            Series: new[] { new AnalyticsSeries("Sessions", platform.Select(p => (double)p.Sessions).ToList()) },
            Height: 300,
            Stacked: false,
            Horizontal: false);

        // Records whether the country list came back empty; the render uses this flag to show the
        // empty-geo message.
        _geoEmpty = geo.Count == 0;
        _geoConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            Categories: geo.Select(c => c.CountryCode).ToList(),
            Series: new[] { new AnalyticsSeries("Sessions", geo.Select(c => (double)c.Sessions).ToList()) },
            Height: 360,
            Stacked: false,
            Horizontal: true);
    }
}
