/*
 * Builds a social analytics page as a hand-written Blazor render tree behind an auth gate, and
 * loads three API datasets for a chosen day range. After the first render with a signed-in user,
 * OnAfterRenderAsync calls ReloadAsync. ReloadAsync fetches channels, follower series and post
 * activity at the same time, stores them in fields, and has BuildCharts turn the series and
 * activity into chart configs. The render methods read only those fields, so each StateHasChanged
 * redraws from whatever the latest current load stored. A load-version counter makes an outdated
 * load throw away its results. The range select and the Retry button start new loads, and the
 * auth-change subscription made in OnInitialized is removed in Dispose.
 */
#nullable enable

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Analytics;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using Microsoft.Extensions.Localization;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// The social analytics page: channels / followers / posts / insights /
/// failure reasons / inbound traffic, over a selectable range (7, 30 or
/// 90 days; 30 by default).
///
/// "Needs reconnect" and "Silently skipped" are separate states and are
/// surfaced as distinct visible warnings — never folded into one.
/// </summary>
[Route("/management/analytics/social")]
public class Social : ComponentBase, IDisposable
{
    private const string SectionClass = "analytics-social__section";
    private const string EmptyClass = "analytics-social__empty";
    /// <summary>
    /// NumericClass is used both on numeric table cells and, through OpenTable, on the header cells
    /// of columns flagged as numeric.
    /// </summary>
    private const string NumericClass = "analytics-social__num";

    [Inject] private ILogger<Social> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Day span of the loaded window. The select offers 7, 30 and 90, and ReloadAsync reads this
    /// value when it computes the start date.
    /// </summary>
    private int _rangeDays = 30;
    /// <summary>
    /// Set only by a failed load that is still current and cleared at the start of every load. It
    /// decides whether RenderPage shows the error strip.
    /// </summary>
    private bool _loadFailed;
    /// <summary>
    /// Guards the automatic first load so it runs once, however many renders follow.
    /// </summary>
    private bool _initialLoadDone;
    /// <summary>
    /// Incremented once per ReloadAsync call. Each call keeps its own value and discards its
    /// results if the counter has moved on by the time its requests finish.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// Starts empty so renders before the first load show the empty-state messages instead of
    /// reading a null list.
    /// </summary>
    private IReadOnlyList<SocialChannelAnalyticsDto> _channels = Array.Empty<SocialChannelAnalyticsDto>();
    /// <summary>
    /// Stays null until a load succeeds. The failures and inbound sections treat null as having no
    /// data.
    /// </summary>
    private SocialPostActivityDto? _activity;
    /// <summary>
    /// Both flags start true, so the charts show their empty messages until BuildCharts finds real
    /// days.
    /// </summary>
    private bool _followerSeriesEmpty = true;
    private bool _activityEmpty = true;
    /// <summary>
    /// Placeholder configs with no labels or series, so the chart components have a config before
    /// the first load. The activity placeholder passes the same two trailing arguments that
    /// BuildCharts uses.
    /// </summary>
    private AnalyticsChartConfig _followerConfig = new(AnalyticsChartType.Line, Array.Empty<string>(), Array.Empty<AnalyticsSeries>());
    private AnalyticsChartConfig _activityConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), Array.Empty<AnalyticsSeries>(), 300, true);

    /// <summary>
    /// Emits the page title, then an AuthGate with the "Analytics.View" policy whose child content
    /// is the whole page. The gate decides whether RenderPage output appears at all. Sequence
    /// numbers are fixed literals because Blazor's diffing matches frames by them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Social analytics — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(3);
        builder.AddComponentParameter(4, "Policy", "Analytics.View");
        builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out header, hub navigation, optional error strip, lede and the six sections in a fixed
    /// order. Each section uses its own hundred-block of sequence numbers (100s, 200s, 400s and so
    /// on), so the offsets added by the helpers never collide across sections.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "analytics-page os-page");
        builder.AddAttribute(12, "data-testid", "management-analytics-social-page");

        RenderHeader(builder);

        builder.OpenComponent<AnalyticsHubNav>(60);
        builder.CloseComponent();

        if (_loadFailed)
        {
            RenderLoadFailedStrip(builder);
        }

        AddTextElement(builder, 90, "p", "analytics-social__lede", null, L["Analytics_Social_Lede"]);

        RenderFollowers(builder);
        RenderChannels(builder);
        RenderInsights(builder);
        RenderActivity(builder);
        RenderFailures(builder);
        RenderInbound(builder);

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "header");
        builder.AddAttribute(21, "class", "analytics-page__header");
        AddTextElement(builder, 22, "h1", "analytics-page__title", null, L["Analytics_Social_Title"]);

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "analytics-page__range");
        builder.OpenElement(32, "label");
        builder.AddContent(33, "Range ");
        builder.OpenElement(34, "select");
        builder.AddAttribute(35, "class", "os-input");
        // The select's value comes from _rangeDays, so after a change the rendered value matches
        // the stored range.
        builder.AddAttribute(36, "value", BindConverter.FormatValue(_rangeDays));
        // CreateBinder parses the chosen option's string value ("7", "30" or "90") into an int,
        // stores it, and then starts a reload with the new range.
        builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, (int value) =>
        {
            _rangeDays = value;
            return ReloadAsync();
        }, _rangeDays));
        // Marks "value" as updated by the browser on change, so the renderer's diff stays in step
        // with what the user picked.
        builder.SetUpdatesAttributeName("value");

        builder.OpenElement(40, "option");
        builder.AddAttribute(41, "value", "7");
        builder.AddContent(42, "Last 7 days");
        builder.CloseElement();

        builder.OpenElement(43, "option");
        builder.AddAttribute(44, "value", "30");
        builder.AddContent(45, "Last 30 days");
        builder.CloseElement();

        builder.OpenElement(46, "option");
        builder.AddAttribute(47, "value", "90");
        builder.AddContent(48, "Last 90 days");
        builder.CloseElement();

        builder.CloseElement(); // select
        builder.CloseElement(); // label
        builder.CloseElement(); // range
        builder.CloseElement(); // header
    }

    /// <summary>
    /// Error strip shown while _loadFailed is true. aria-live lets screen readers announce it, and
    /// the Retry button calls ReloadAsync directly, which clears the flag before fetching.
    /// </summary>
    private void RenderLoadFailedStrip(RenderTreeBuilder builder)
    {
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "analytics-page__error-strip");
        builder.AddAttribute(72, "aria-live", "polite");
        AddTextElement(builder, 73, "strong", null, null, L["Admin_LoadFailed_Title"]);
        builder.AddContent(77, " ");
        AddTextElement(builder, 78, "span", null, null, L["Admin_LoadFailed_Body"]);
        builder.OpenElement(82, "button");
        builder.AddAttribute(83, "class", "os-btn os-btn-outline");
        builder.AddAttribute(84, "type", "button");
        // ReloadAsync takes no arguments, so the click's MouseEventArgs is ignored.
        builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        builder.AddContent(86, L["Admin_RetryButton"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The chart is always rendered, even with no data. The empty message is added below it when
    /// BuildCharts found no follower days.
    /// </summary>
    private void RenderFollowers(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "section");
        builder.AddAttribute(101, "class", SectionClass);
        builder.AddAttribute(102, "data-testid", "analytics-social-followers");
        builder.OpenComponent<AnalyticsChart>(103);
        builder.AddComponentParameter(104, "ElementId", "social-followers");
        builder.AddComponentParameter(105, "Title", L["Analytics_Social_Followers_Title"].Value);
        builder.AddComponentParameter(106, "Config", _followerConfig);
        builder.AddComponentParameter(107, "Caption", L["Analytics_Social_Followers_Caption"].Value);
        builder.AddComponentParameter(108, "CaptionTestId", "social-followers-caption");
        builder.CloseComponent();
        // Example: an empty series list gives no days, so _followerSeriesEmpty is true and this
        // paragraph appears.
        if (_followerSeriesEmpty)
        {
            AddTextElement(builder, 110, "p", EmptyClass, "analytics-social-followers-empty", L["Analytics_Social_Followers_Empty"]);
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Channel table with one row per channel. Before the table, a "silently skipped" warning
    /// appears if any channel has that flag. This warning is kept apart from the reconnect warning
    /// in the insights section.
    /// </summary>
    private void RenderChannels(RenderTreeBuilder builder)
    {
        OpenTitledSection(builder, 200, "analytics-social-channels",
            "Analytics_Social_Channels_Title", "Analytics_Social_Channels_Caption", "analytics-social-channels-caption");

        if (_channels.Count == 0)
        {
            AddTextElement(builder, 210, "p", EmptyClass, "analytics-social-channels-empty", L["Analytics_Social_Channels_Empty"]);
        }
        else
        {
            if (_channels.Any(c => c.SilentlySkipped))
            {
                builder.OpenElement(220, "div");
                builder.AddAttribute(221, "class", "analytics-social__warning");
                builder.AddAttribute(222, "role", "status");
                builder.AddAttribute(223, "data-testid", "analytics-social-silently-skipped");
                AddTextElement(builder, 224, "strong", null, null, L["Analytics_Social_SilentlySkipped_Title"]);
                builder.AddContent(228, " ");
                AddTextElement(builder, 229, "span", null, null, L["Analytics_Social_SilentlySkipped_Body"]);
                builder.AddContent(233, " ");
                AddTextElement(builder, 234, "span", "analytics-social__warning-list", null,
                    string.Join(", ", _channels.Where(c => c.SilentlySkipped).Select(c => $"{c.Network} · {c.Locale}")));
                builder.CloseElement();
            }

            // Ten columns. The true flag marks the numeric ones, which get NumericClass on their
            // header cells.
            OpenTable(builder, 240,
                (L["Analytics_Social_Col_Channel"].Value, false),
                (L["Analytics_Social_Col_Status"].Value, false),
                (L["Analytics_Social_Col_Followers"].Value, true),
                (L["Analytics_Social_Col_Growth"].Value, true),
                (L["Analytics_Social_Col_Following"].Value, true),
                (L["Analytics_Social_Col_NetworkPosts"].Value, true),
                (L["Analytics_Social_Col_Posted"].Value, true),
                (L["Analytics_Social_Col_Failed"].Value, true),
                (L["Analytics_Social_Col_Skipped"].Value, true),
                (L["Analytics_Social_Col_Clicks"].Value, true));

            foreach (var channel in _channels)
            {
                builder.OpenElement(260, "tr");
                builder.AddAttribute(261, "data-testid", "analytics-social-channel-row");

                builder.OpenElement(262, "td");
                AddTextElement(builder, 263, "span", "analytics-social__channel", null, channel.Network);
                builder.AddContent(267, " ");
                AddTextElement(builder, 268, "span", "analytics-social__locale", null, channel.Locale);
                // The account name is added only when it is not null, empty or whitespace.
                if (!string.IsNullOrWhiteSpace(channel.AccountName))
                {
                    AddTextElement(builder, 272, "span", "analytics-social__account", null, channel.AccountName);
                }
                builder.CloseElement();

                builder.OpenElement(276, "td");
                AddTextElement(builder, 277, "span", "analytics-social__status", null, channel.Status);
                if (channel.SilentlySkipped)
                {
                    // A skipped channel also gets an inline badge on its row, so the state is
                    // visible both in the summary warning and per channel.
                    AddTextElement(builder, 281, "span", "analytics-social__badge", "analytics-social-inactive-badge", L["Analytics_Social_Inactive_Badge"]);
                }
                builder.CloseElement();

                // Follower, growth, following and network post counts go through Count/Delta,
                // which show "—" when the value is null.
                AddTextElement(builder, 285, "td", NumericClass, null, Count(channel.Followers));
                AddTextElement(builder, 289, "td", NumericClass, null, Delta(channel.FollowerGrowth));
                AddTextElement(builder, 293, "td", NumericClass, null, Count(channel.Following));
                AddTextElement(builder, 297, "td", NumericClass, null, Count(channel.PostCount));
                // Posted, failed, skipped and click counts are formatted directly with N0, without
                // the dash fallback.
                AddTextElement(builder, 301, "td", NumericClass, null, channel.PostsPosted.ToString("N0"));
                AddTextElement(builder, 305, "td", NumericClass, null, channel.PostsFailed.ToString("N0"));
                AddTextElement(builder, 309, "td", NumericClass, null, channel.PostsSkipped.ToString("N0"));
                AddTextElement(builder, 313, "td", NumericClass, null, channel.ShortLinkClicks.ToString("N0"));

                builder.CloseElement();
            }

            CloseTable(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Insight metrics table with one row per channel. The reconnect warning is checked before the
    /// empty case, and with no channels Any is false, so the warning never appears next to the
    /// empty message.
    /// </summary>
    private void RenderInsights(RenderTreeBuilder builder)
    {
        OpenTitledSection(builder, 400, "analytics-social-insights",
            "Analytics_Social_Insights_Title", "Analytics_Social_Insights_Caption", "analytics-social-insights-caption");

        // Exact, case-sensitive match on the availability string that InsightStateLabel also maps.
        if (_channels.Any(c => c.InsightsAvailability == "ReconnectRequired"))
        {
            builder.OpenElement(410, "div");
            builder.AddAttribute(411, "class", "analytics-social__warning");
            builder.AddAttribute(412, "role", "status");
            builder.AddAttribute(413, "data-testid", "analytics-social-reconnect-required");
            AddTextElement(builder, 414, "strong", null, null, L["Analytics_Social_Reconnect_Title"]);
            builder.AddContent(418, " ");
            AddTextElement(builder, 419, "span", null, null, L["Analytics_Social_Reconnect_Body"]);
            builder.CloseElement();
        }

        if (_channels.Count == 0)
        {
            AddTextElement(builder, 430, "p", EmptyClass, null, L["Analytics_Social_Channels_Empty"]);
        }
        else
        {
            OpenTable(builder, 440,
                (L["Analytics_Social_Col_Channel"].Value, false),
                (L["Analytics_Social_Col_InsightState"].Value, false),
                (L["Analytics_Social_Col_Impressions"].Value, true),
                (L["Analytics_Social_Col_Reach"].Value, true),
                (L["Analytics_Social_Col_ProfileViews"].Value, true),
                (L["Analytics_Social_Col_Engagements"].Value, true));

            foreach (var channel in _channels)
            {
                builder.OpenElement(460, "tr");
                builder.AddAttribute(461, "data-testid", "analytics-social-insight-row");

                builder.OpenElement(462, "td");
                AddTextElement(builder, 463, "span", "analytics-social__channel", null, channel.Network);
                builder.AddContent(467, " ");
                AddTextElement(builder, 468, "span", "analytics-social__locale", null, channel.Locale);
                builder.CloseElement();

                // InsightStateLabel turns the raw availability string into localized text, falling
                // back to "not attempted" for unknown values.
                AddTextElement(builder, 475, "td", null, null, InsightStateLabel(channel.InsightsAvailability));
                AddTextElement(builder, 479, "td", NumericClass, null, Count(channel.Impressions));
                AddTextElement(builder, 483, "td", NumericClass, null, Count(channel.Reach));
                AddTextElement(builder, 487, "td", NumericClass, null, Count(channel.ProfileViews));
                AddTextElement(builder, 491, "td", NumericClass, null, Count(channel.Engagements));

                builder.CloseElement();
            }

            CloseTable(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Same chart-plus-empty-message pattern as the followers section, using the daily activity
    /// config from BuildCharts.
    /// </summary>
    private void RenderActivity(RenderTreeBuilder builder)
    {
        builder.OpenElement(600, "section");
        builder.AddAttribute(601, "class", SectionClass);
        builder.AddAttribute(602, "data-testid", "analytics-social-activity");
        builder.OpenComponent<AnalyticsChart>(603);
        builder.AddComponentParameter(604, "ElementId", "social-activity");
        builder.AddComponentParameter(605, "Title", L["Analytics_Social_Activity_Title"].Value);
        builder.AddComponentParameter(606, "Config", _activityConfig);
        builder.AddComponentParameter(607, "Caption", L["Analytics_Social_Activity_Caption"].Value);
        builder.AddComponentParameter(608, "CaptionTestId", "social-activity-caption");
        builder.CloseComponent();
        if (_activityEmpty)
        {
            AddTextElement(builder, 610, "p", EmptyClass, "analytics-social-activity-empty", L["Analytics_Social_Activity_Empty"]);
        }
        builder.CloseElement();
    }

    /// <summary>
    /// One row per failure reason, in the order the API returned them. Both a missing activity
    /// payload and an empty reasons list show the empty message.
    /// </summary>
    private void RenderFailures(RenderTreeBuilder builder)
    {
        OpenTitledSection(builder, 700, "analytics-social-failures",
            "Analytics_Social_Failures_Title", "Analytics_Social_Failures_Caption", "analytics-social-failures-caption");

        if (_activity is null || _activity.FailureReasons.Count == 0)
        {
            AddTextElement(builder, 710, "p", EmptyClass, "analytics-social-failures-empty", L["Analytics_Social_Failures_Empty"]);
        }
        else
        {
            OpenTable(builder, 720,
                (L["Analytics_Social_Col_Channel"].Value, false),
                (L["Analytics_Social_Col_Reason"].Value, false),
                (L["Analytics_Social_Col_Occurrences"].Value, true));

            foreach (var failure in _activity.FailureReasons)
            {
                builder.OpenElement(740, "tr");
                builder.AddAttribute(741, "data-testid", "analytics-social-failure-row");
                AddTextElement(builder, 742, "td", null, null, failure.Network);
                AddTextElement(builder, 746, "td", "analytics-social__reason", null, failure.Reason);
                AddTextElement(builder, 750, "td", NumericClass, null, failure.Count.ToString("N0"));
                builder.CloseElement();
            }

            CloseTable(builder);
        }

        builder.CloseElement();
    }

    private void RenderInbound(RenderTreeBuilder builder)
    {
        OpenTitledSection(builder, 800, "analytics-social-inbound",
            "Analytics_Social_Inbound_Title", "Analytics_Social_Inbound_Caption", "analytics-social-inbound-caption");

        // Only a null payload shows the empty message. An activity with no inbound entries renders
        // an empty stats container instead.
        if (_activity is null)
        {
            AddTextElement(builder, 810, "p", EmptyClass, "analytics-social-inbound-empty", L["Analytics_Social_Inbound_Empty"]);
        }
        else
        {
            builder.OpenElement(820, "div");
            builder.AddAttribute(821, "class", "analytics-social__stats");
            // Each network becomes one stat tile, with the N0-formatted session count above the
            // network name.
            foreach (var inbound in _activity.InboundByNetwork)
            {
                builder.OpenElement(822, "div");
                builder.AddAttribute(823, "class", "analytics-social__stat");
                builder.AddAttribute(824, "data-testid", "analytics-social-inbound-stat");
                AddTextElement(builder, 825, "span", "analytics-social__stat-value", null, inbound.Sessions.ToString("N0"));
                AddTextElement(builder, 829, "span", "analytics-social__stat-label", null, inbound.Network);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>Opens a section with its heading and caption; the caller closes it.</summary>
    private void OpenTitledSection(RenderTreeBuilder builder, int sequence, string testId, string titleKey, string captionKey, string captionTestId)
    {
        builder.OpenElement(sequence, "section");
        builder.AddAttribute(sequence + 1, "class", SectionClass);
        builder.AddAttribute(sequence + 2, "data-testid", testId);
        AddTextElement(builder, sequence + 3, "h2", "analytics-social__title", null, L[titleKey]);
        builder.OpenComponent<AnalyticsCaption>(sequence + 7);
        builder.AddComponentParameter(sequence + 8, "Text", L[captionKey].Value);
        builder.AddComponentParameter(sequence + 9, "TestId", captionTestId);
        builder.CloseComponent();
    }

    /// <summary>Opens a table wrapper, writes the header row and opens the body.</summary>
    private static void OpenTable(RenderTreeBuilder builder, int sequence, params (string Text, bool Numeric)[] columns)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "analytics-social__table-wrap");
        builder.OpenElement(sequence + 2, "table");
        builder.AddAttribute(sequence + 3, "class", "analytics-social__table");
        builder.OpenElement(sequence + 4, "thead");
        builder.OpenElement(sequence + 5, "tr");
        foreach (var (text, numeric) in columns)
        {
            builder.OpenElement(sequence + 6, "th");
            builder.AddAttribute(sequence + 7, "scope", "col");
            if (numeric)
            {
                builder.AddAttribute(sequence + 8, "class", NumericClass);
            }
            builder.AddContent(sequence + 9, text);
            builder.CloseElement();
        }
        builder.CloseElement(); // tr
        builder.CloseElement(); // thead
        builder.OpenElement(sequence + 10, "tbody");
    }

    /// <summary>
    /// Closes the three elements that OpenTable leaves open, innermost first.
    /// </summary>
    private static void CloseTable(RenderTreeBuilder builder)
    {
        builder.CloseElement(); // tbody
        builder.CloseElement(); // table
        builder.CloseElement(); // wrapper
    }

    /// <summary>
    /// Uses sequence through sequence+3, so callers space consecutive calls at least four apart
    /// (for example 263 then 267). A null class or test id leaves that attribute out, and null text
    /// gives an element with no content.
    /// </summary>
    private static void AddTextElement(RenderTreeBuilder builder, int sequence, string tag, string? cssClass, string? testId, string? text)
    {
        builder.OpenElement(sequence, tag);
        if (cssClass is not null)
        {
            builder.AddAttribute(sequence + 1, "class", cssClass);
        }
        if (testId is not null)
        {
            builder.AddAttribute(sequence + 2, "data-testid", testId);
        }
        builder.AddContent(sequence + 3, text);
        builder.CloseElement();
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// InvokeAsync runs the re-render on the renderer's context, since the auth event may be raised
    /// from elsewhere. The returned task is discarded on purpose.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing stops the auth service from calling back into a disposed page.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The load is triggered after the first render at which the user is signed in.
        // _initialLoadDone stops it from running twice. After that, loads happen only through
        // the range select or the Retry button.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // The flag is set before the await. ReloadAsync calls StateHasChanged, which leads to
            // another OnAfterRenderAsync while the load is still running, and that call must not
            // start a second load.
            _initialLoadDone = true;
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Runs one load. It bumps the version, clears the error state and re-renders, fetches all
    /// three datasets at the same time, then stores them and rebuilds the charts, or on failure
    /// logs, reports telemetry and shows a toast. The finally block always re-renders, even for a
    /// discarded outdated load.
    /// </summary>
    private async Task ReloadAsync()
    {
        // The sign-in state at the start of the load is captured for the log and telemetry
        // entries.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        // This load's own version, compared after every await to detect that a newer load has
        // started.
        var loadVersion = ++_loadVersion;
        Logger.LogInformation(
            "Social analytics load — fetching data signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart, AuthState.CurrentUser?.Sub);

        _loadFailed = false;
        StateHasChanged();

        try
        {
            var to = DateTime.UtcNow;
            // Window ends now in UTC and starts _rangeDays earlier. For example, with 30 the
            // window covers the last 30 days up to this moment.
            var from = to.AddDays(-_rangeDays);

            // All three tasks start before any await, so the requests run at the same time rather
            // than one after another.
            var channelsTask = Api.GetSocialChannelsAsync(from, to);
            var seriesTask = Api.GetSocialFollowerSeriesAsync(from, to);
            var activityTask = Api.GetSocialPostActivityAsync(from, to);

            // WhenAll faults if any request fails, which sends control to the catch block with no
            // fields changed.
            await Task.WhenAll(channelsTask, seriesTask, activityTask);
            // If the user switched from 30 to 7 days while the 30-day requests were in flight, the
            // 30-day results are dropped here so they cannot overwrite the 7-day load.
            if (loadVersion != _loadVersion) return;

            // The tasks have already completed, so these awaits only unwrap their results.
            _channels = await channelsTask;
            var series = await seriesTask;
            _activity = await activityTask;

            BuildCharts(series, _activity);
        }
        catch (Exception ex)
        {
            // A failure from an outdated load is ignored, so it shows no strip or toast over a
            // newer load.
            if (loadVersion != _loadVersion) return;
            _loadFailed = true;
            Logger.LogError(
                ex,
                "Social analytics load — failed signedIn={SignedIn} sub={Sub}",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);

            // Telemetry records the page path, the sign-in state at the start, and the subject,
            // with "(none)" when there is no current user.
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
            {
                ["page"] = "/management/analytics/social",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
            });
            // The tick count makes each failure toast's Id distinct, so repeated failures each get
            // their own notification.
            Toast.Show(new ToastNotification(
                Id: $"social-analytics-load-failed-{DateTime.UtcNow.Ticks}",
                Title: L["Admin_LoadFailed_Title"],
                Body: L["Admin_LoadFailed_Body"],
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            // Re-render on every path, so the page reflects new data, the error strip, or the
            // cleared state.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Null becomes an em dash. Otherwise N0 formats in the current culture, for example 12345
    /// becomes "12,345" under en-US.
    /// </summary>
    private string Count(int? value) => value?.ToString("N0") ?? "—";
    private string Count(long? value) => value?.ToString("N0") ?? "—";

    /// <summary>Signed delta for a follower change; never invents a gain.</summary>
    private string Delta(int? value)
    {
        if (value is null) return "—";
        return value.Value > 0 ? $"+{value.Value:N0}" : value.Value.ToString("N0");
    }

    /// <summary>
    /// Null or any unlisted value falls through to the discard arm.
    /// </summary>
    private string InsightStateLabel(string availability) => availability switch
    {
        "Available" => L["Analytics_Social_Insight_Available"],
        "ReconnectRequired" => L["Analytics_Social_Insight_ReconnectRequired"],
        "Unsupported" => L["Analytics_Social_Insight_Unsupported"],
        "Failed" => L["Analytics_Social_Insight_Failed"],
        _ => L["Analytics_Social_Insight_NotAttempted"],
    };

    /// <summary>
    /// One follower line per network/locale account; post activity is a
    /// separate daily bar chart of posted / failed / skipped counts.
    /// </summary>
    private void BuildCharts(IReadOnlyList<SocialFollowerSeriesDto> series, SocialPostActivityDto? activity)
    {
        // Followers.
        var days = series.SelectMany(s => s.Points.Select(p => p.Day)).Distinct().OrderBy(d => d).ToList();
        _followerSeriesEmpty = days.Count == 0;
        _followerConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Line,
            days.Select(d => d.ToString("yyyy-MM-dd")).ToList(),
            series.Where(s => s.Points.Count > 0).Select(s =>
            {
                // Each account may have at most one point per day, since ToDictionary throws on a
                // duplicate key.
                var byDay = s.Points.ToDictionary(p => p.Day, p => (double)p.Followers);
                // A day this account has no observation for keeps its last known count (its first
                // one before it starts), so another account's extra days do not plot as drops to 0.
                var last = (double)s.Points.MinBy(p => p.Day)!.Followers;
                return new AnalyticsSeries(
                    Name: $"{s.Network} · {s.Locale}",
                    Data: days.Select(d => last = byDay.GetValueOrDefault(d, last)).ToList());
            }).ToList());

        // Post activity (daily, for the bar chart).
        var activityDays = activity?.Days ?? Array.Empty<SocialPostActivityDayDto>();
        // Duplicate days in the activity list collapse into one label, and their counts are summed
        // below.
        var activityDates = activityDays.Select(a => a.Day).Distinct().OrderBy(d => d).ToList();
        _activityEmpty = activityDates.Count == 0;
        _activityConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            activityDates.Select(d => d.ToString("yyyy-MM-dd")).ToList(),
            new[]
            {
                new AnalyticsSeries(L["Analytics_Social_Col_Posted"],
                    activityDates.Select(d => (double)activityDays.Where(a => a.Day == d).Sum(a => a.Posted)).ToList()),
                new AnalyticsSeries(L["Analytics_Social_Col_Failed"],
                    activityDates.Select(d => (double)activityDays.Where(a => a.Day == d).Sum(a => a.Failed)).ToList()),
                new AnalyticsSeries(L["Analytics_Social_Col_Skipped"],
                    activityDates.Select(d => (double)activityDays.Where(a => a.Day == d).Sum(a => a.Skipped)).ToList()),
            },
            300, true);
    }
}
