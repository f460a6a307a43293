/*
 * Renders a management analytics page showing how sessions split across client channels over a
 * chosen look-back window, as a donut chart and a table of counts and percent shares.
 * BuildRenderTree builds the markup by hand and hands the page body to an AuthGate component as
 * its child content. The body reads fields that ReloadAsync fills through BuildChart. The first
 * load starts from OnAfterRenderAsync once the user is signed in, and an auth-change subscription
 * re-renders the page so that a sign-in after the first render still reaches that point. Later
 * loads come from changing the range or pressing retry, and a version counter lets only the newest
 * request replace the rows, total and chart config.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Analytics;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Pages.Management
{
    /// <summary>
    /// Channel-mix analytics -- client acquisition channel sessions split.
    /// </summary>
    [Route("/management/analytics/channels")]
    public class Channels : ComponentBase, IDisposable
    {
        #region Services & State

        /// <summary>
        /// The component framework sets these injected services before OnInitialized runs; the
        /// default! initializers only silence nullable warnings until then.
        /// </summary>
        [Inject] private IGarreLorApiClient Api { get; set; } = default!;
        [Inject] private IAuthState AuthState { get; set; } = default!;
        [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
        [Inject] private IToastService Toast { get; set; } = default!;
        [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
        [Inject] private ILogger<Channels> Logger { get; set; } = default!;

        /// <summary>Scoped CSS attribute shared by every element of this page.</summary>
        private const string CssScope = "b-89vrz7p4x2";

        /// <summary>Look-back window in days. Default 30.</summary>
        private int _rangeDays = 30;

        /// <summary>Channel rows from the API.</summary>
        private IReadOnlyList<AnalyticsChannelSliceDto> _rows = Array.Empty<AnalyticsChannelSliceDto>();

        /// <summary>
        /// Placeholder config with no labels and one empty series, so the chart has a valid config
        /// before the first load completes. BuildChart replaces it and names the series with a
        /// localized string.
        /// </summary>
        private AnalyticsChartConfig _mixConfig = new(
            AnalyticsChartType.Donut,
            Array.Empty<string>(),
            new[]
            {
                new AnalyticsSeries(
                    "Sessions",
                    Array.Empty<double>())
            });

        /// <summary>
        /// Set in ReloadAsync's catch block and cleared at the start of every ReloadAsync call;
        /// while true, the error strip with a retry button is rendered.
        /// </summary>
        private bool _loadFailed;
        /// <summary>
        /// Makes OnAfterRenderAsync start the automatic load at most once; every later load comes
        /// from the range picker or the retry button.
        /// </summary>
        private bool _initialLoadDone;

        /// <summary>Increments per load so only the latest request applies its result.</summary>
        private int _loadVersion;

        /// <summary>Sum of all channel sessions for percent share.</summary>
        private int _totalSessions;

        #endregion

        #region Markup

        /// <summary>
        /// Sequence numbers only need to stay constant for each call site. BuildPageContent
        /// restarts at 0 because it is a separate RenderFragment with its own frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Channel mix — GarreLor")));
            builder.CloseComponent();

            builder.OpenComponent<AuthGate>(3);
            builder.AddComponentParameter(4, "Policy", "Analytics.View");
            builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
            // Passed as a method group, so each time AuthGate renders its child content, the body
            // reads the current fields.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
        }

        private void BuildPageContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "analytics-page os-page");
            builder.AddAttribute(2, "data-testid", "management-analytics-channels-page");
            // An attribute with a name and no value carries the scoped-CSS marker; every element
            // repeats it so the page's scoped selectors match.
            builder.AddAttribute(3, CssScope);

            // Header with title and range picker
            builder.OpenElement(4, "header");
            builder.AddAttribute(5, "class", "analytics-page__header");
            builder.AddAttribute(6, CssScope);

            builder.OpenElement(7, "h1");
            builder.AddAttribute(8, "class", "analytics-page__title");
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, L["Analytics_Channels_Title"].Value);
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "analytics-page__range");
            builder.AddAttribute(13, CssScope);
            builder.OpenElement(14, "label");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, L["Analytics_Range_Label"].Value);

            builder.OpenElement(17, "select");
            builder.AddAttribute(18, "class", "os-input");
            // BindConverter formats the int the same way the binder parses it, so the select shows
            // the current window.
            builder.AddAttribute(19, "value", BindConverter.FormatValue(_rangeDays));
            // The binder parses the chosen option's string into an int, stores it in _rangeDays
            // and reloads with the new window.
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(
                this,
                new Func<int, Task>(async value =>
                {
                    _rangeDays = value;
                    await ReloadAsync();
                }),
                _rangeDays));
            // Tells the renderer that this onchange handler updates the value attribute, so
            // diffing keeps the DOM's value in step with _rangeDays.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(21, CssScope);

            // The option values must parse as int for the binder, and one of them equals the
            // default of 30 so the select matches on first render.
            builder.OpenElement(22, "option");
            builder.AddAttribute(23, "value", "7");
            builder.AddAttribute(24, CssScope);
            builder.AddContent(25, L["Analytics_Range_7"].Value);
            builder.CloseElement();

            builder.OpenElement(26, "option");
            builder.AddAttribute(27, "value", "30");
            builder.AddAttribute(28, CssScope);
            builder.AddContent(29, L["Analytics_Range_30"].Value);
            builder.CloseElement();

            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value", "90");
            builder.AddAttribute(32, CssScope);
            builder.AddContent(33, L["Analytics_Range_90"].Value);
            builder.CloseElement();

            builder.CloseElement(); // select
            builder.CloseElement(); // label
            builder.CloseElement(); // range div
            builder.CloseElement(); // header

            builder.OpenComponent<AnalyticsHubNav>(34);
            builder.CloseComponent();

            // Error strip with retry
            if (_loadFailed)
            {
                // aria-live polite lets screen readers announce the strip when a failed load adds
                // it.
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "analytics-page__error-strip");
                builder.AddAttribute(37, "aria-live", "polite");
                builder.AddAttribute(38, CssScope);

                builder.OpenElement(39, "strong");
                builder.AddAttribute(40, CssScope);
                builder.AddContent(41, L["Admin_LoadFailed_Title"].Value);
                builder.CloseElement();

                builder.OpenElement(42, "span");
                builder.AddAttribute(43, CssScope);
                builder.AddContent(44, L["Admin_LoadFailed_Body"].Value);
                builder.CloseElement();

                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "class", "os-btn os-btn-outline");
                builder.AddAttribute(47, "type", "button");
                // The callback targets this component, so the page re-renders after ReloadAsync's
                // task finishes, in addition to ReloadAsync's own StateHasChanged calls.
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
                builder.AddAttribute(49, CssScope);
                builder.AddContent(50, L["Admin_RetryButton"].Value);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "analytics-page__coverage-note");
            builder.AddAttribute(53, "data-testid", "analytics-channels-coverage-note");
            builder.AddAttribute(54, CssScope);
            builder.AddContent(55, L["Analytics_Channels_CoverageNote"].Value);
            builder.CloseElement();

            // Chart and table grid
            builder.OpenElement(56, "section");
            builder.AddAttribute(57, "class", "analytics-channels__grid");
            builder.AddAttribute(58, CssScope);

            builder.OpenComponent<AnalyticsChart>(59);
            builder.AddComponentParameter(60, "ElementId", "channels-mix");
            builder.AddComponentParameter(61, "Title", L["Analytics_Channels_Mix"].Value);
            builder.AddComponentParameter(62, "Caption", L["Analytics_Channels_Mix_Caption"].Value);
            builder.AddComponentParameter(63, "CaptionTestId", "channels-mix-caption");
            // BuildChart assigns a new instance rather than mutating this one, so a new reference
            // reaches the chart on the next render.
            builder.AddComponentParameter(64, "Config", _mixConfig);
            builder.CloseComponent();

            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "analytics-channels__table-wrap");
            builder.AddAttribute(67, CssScope);

            builder.OpenComponent<AnalyticsCaption>(68);
            builder.AddComponentParameter(69, "Text", L["Analytics_Channels_Table_Caption"].Value);
            builder.AddComponentParameter(70, "TestId", "channels-table-caption");
            builder.CloseComponent();

            builder.OpenElement(71, "table");
            builder.AddAttribute(72, "class", "analytics-channels__table");
            builder.AddAttribute(73, CssScope);

            builder.OpenElement(74, "thead");
            builder.AddAttribute(75, CssScope);
            builder.OpenElement(76, "tr");
            builder.AddAttribute(77, CssScope);

            builder.OpenElement(78, "th");
            builder.AddAttribute(79, "scope", "col");
            builder.AddAttribute(80, CssScope);
            builder.AddContent(81, L["Analytics_Channels_Col_Channel"].Value);
            builder.CloseElement();

            builder.OpenElement(82, "th");
            builder.AddAttribute(83, "scope", "col");
            builder.AddAttribute(84, "class", "analytics-channels__num");
            builder.AddAttribute(85, CssScope);
            builder.AddContent(86, L["Analytics_Channels_Col_Sessions"].Value);
            builder.CloseElement();

            builder.OpenElement(87, "th");
            builder.AddAttribute(88, "scope", "col");
            builder.AddAttribute(89, "class", "analytics-channels__num");
            builder.AddAttribute(90, CssScope);
            builder.AddContent(91, L["Analytics_Channels_Col_Share"].Value);
            builder.CloseElement();

            builder.CloseElement(); // tr
            builder.CloseElement(); // thead

            builder.OpenElement(92, "tbody");
            builder.AddAttribute(93, CssScope);
            if (_rows.Count == 0)
            {
                // A single cell spanning all three columns. It shows before the first load, after
                // an empty result, and after a first load that failed, because _rows is then still
                // the initial empty array.
                builder.OpenElement(94, "tr");
                builder.AddAttribute(95, CssScope);
                builder.OpenElement(96, "td");
                builder.AddAttribute(97, "colspan", "3");
                builder.AddAttribute(98, "class", "analytics-channels__empty");
                builder.AddAttribute(99, "data-testid", "analytics-channels-empty");
                builder.AddAttribute(100, CssScope);
                builder.AddContent(101, L["Analytics_Channels_Empty"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Rows appear in the order the API returned them, which is also the order of the
                // chart's labels and values.
                foreach (var row in _rows)
                {
                    builder.OpenElement(102, "tr");
                    builder.AddAttribute(103, "data-testid", "analytics-channel-row");
                    builder.AddAttribute(104, CssScope);

                    builder.OpenElement(105, "td");
                    builder.AddAttribute(106, CssScope);
                    // ChannelLabel matches the channel string exactly and case-sensitively, so
                    // "ios" or a new channel name falls to the unknown label.
                    builder.AddContent(107, ChannelLabel(row.Channel));
                    builder.CloseElement();

                    builder.OpenElement(108, "td");
                    builder.AddAttribute(109, "class", "analytics-channels__num");
                    builder.AddAttribute(110, CssScope);
                    // N0 uses the current culture's group separator and no decimals, e.g. 12345
                    // shows as "12,345" under en-US.
                    builder.AddContent(111, row.Sessions.ToString("N0"));
                    builder.CloseElement();

                    builder.OpenElement(112, "td");
                    builder.AddAttribute(113, "class", "analytics-channels__num");
                    builder.AddAttribute(114, CssScope);
                    // Share is sessions over _totalSessions times 100, or 0 when the total is 0.
                    // With 1 of 3 sessions, 33.333 shows as "33.3"; with 50 of 200, 25.0 shows as
                    // "25".
                    builder.AddContent(115, SharePercent(row.Sessions).ToString("0.#"));
                    builder.AddContent(116, "%");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement(); // tbody
            builder.CloseElement(); // table
            builder.CloseElement(); // table-wrap
            builder.CloseElement(); // section
            builder.CloseElement(); // page
        }

        #endregion

        #region Lifecycle

        // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
        // starts the initial load then.
        protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

        /// <summary>
        /// The auth event may be raised outside the renderer's context, so InvokeAsync moves
        /// StateHasChanged onto it. The returned task is discarded. The resulting render runs
        /// OnAfterRenderAsync, which starts the first load once the user is signed in.
        /// </summary>
        private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

        /// <summary>
        /// Unsubscribes the same delegate added in OnInitialized, so the auth service no longer
        /// calls into this page after disposal.
        /// </summary>
        public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

        /// <summary>
        /// Runs after every render, not only the first, which lets a sign-in that happens later
        /// still trigger the first load.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Load after the first render at which the user is signed in; the flag keeps a second
            // call from starting another fetch.
            if (AuthState.IsLoggedIn && !_initialLoadDone)
            {
                // The flag is set before awaiting. ReloadAsync renders while the request is
                // running, which calls this method again, and the flag stops that call from
                // starting a second fetch.
                _initialLoadDone = true;
                await ReloadAsync();
            }
        }

        #endregion
        #region Loaders

        private async Task ReloadAsync()
        {
            // The sign-in state is read once here so both log lines and the telemetry report use
            // the value from when the load began.
            var wasLoggedInAtStart = AuthState.IsLoggedIn;
            Logger.LogInformation(
                "Channel-mix analytics load — fetching data signedIn={SignedIn} sub={Sub}",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);

            // Clearing the flag and rendering at once removes an earlier error strip while the new
            // request runs.
            _loadFailed = false;
            StateHasChanged();
            try
            {
                var to = DateTime.UtcNow;
                // The window ends at the current UTC time, e.g. with 30 selected it covers the 30
                // days before now.
                var from = to.AddDays(-_rangeDays);
                // Incremented before the await. If the range changes twice quickly, the first
                // request holds version 1 while _loadVersion is 2, so its result is dropped.
                var version = ++_loadVersion;
                var mix = await Api.GetAnalyticsChannelMixAsync(from, to);
                // BuildChart runs only on success, so a failed load keeps the previous rows, total
                // and chart on screen beneath the error strip. A result from an older request is
                // ignored when a newer one has started.
                if (version == _loadVersion)
                {
                    BuildChart(mix);
                }
            }
            catch (Exception ex)
            {
                _loadFailed = true;
                Logger.LogError(ex,
                    "Channel-mix analytics load — failed signedIn={SignedIn} sub={Sub}",
                    wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
                // Adds the page route, the starting sign-in flag and the current user's sub (or
                // "(none)" when there is no user) to the reported exception.
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object>
                {
                    ["page"] = "/management/analytics/channels",
                    ["signedInAtStart"] = wasLoggedInAtStart,
                    ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)"
                });
                // The tick count makes each toast id distinct, so repeated failures each get their
                // own toast id.
                Toast.Show(new ToastNotification(
                    $"channels-analytics-load-failed-{DateTime.UtcNow.Ticks}",
                    L["Admin_LoadFailed_Title"],
                    L["Admin_LoadFailed_Body"],
                    null,
                    "error"));
            }
            finally
            {
                // Runs on success and on failure, so the page shows either the new data or the
                // error strip once the request ends.
                StateHasChanged();
            }
        }

        #endregion

        #region Chart builder

        /// <summary>
        /// Stores the rows and their session total for the table's share column. It builds the
        /// chart labels and values from the same list in the same order, so label i belongs to
        /// value i.
        /// </summary>
        private void BuildChart(IReadOnlyList<AnalyticsChannelSliceDto> mix)
        {
            _rows = mix;
            // For example, Web with 60 and iOS with 40 gives 100, so the table shows 60% and 40%.
            _totalSessions = mix.Sum(r => r.Sessions);

            _mixConfig = new AnalyticsChartConfig(
                AnalyticsChartType.Donut,
                mix.Select(r => ChannelLabel(r.Channel)).ToList(),
                new[]
                {
                    new AnalyticsSeries(
                        L["Analytics_Channels_Col_Sessions"].Value,
                        mix.Select(r => (double)r.Sessions).ToList())
                });
        }

        /// <summary>Percent share of total sessions for one channel.</summary>
        private double SharePercent(int sessions) =>
            _totalSessions is 0 ? 0 : sessions * 100.0 / _totalSessions;

        /// <summary>Localized label for a persisted channel discriminator.</summary>
        private string ChannelLabel(string channel) => channel switch
        {
            "Web" => L["Analytics_Channels_Label_Web"],
            "GooglePlay" => L["Analytics_Channels_Label_GooglePlay"],
            "iOS" => L["Analytics_Channels_Label_Ios"],
            "iPadOS" => L["Analytics_Channels_Label_IPadOS"],
            "MacCatalyst" => L["Analytics_Channels_Label_MacCatalyst"],
            "Windows" => L["Analytics_Channels_Label_Windows"],
            "Amazon" => L["Analytics_Channels_Label_Amazon"],
            "Samsung" => L["Analytics_Channels_Label_Samsung"],
            "Uptodown" => L["Analytics_Channels_Label_Uptodown"],
            _ => L["Analytics_Channels_Label_Unknown"]
        };

        #endregion
    }
}
