/*
 * Renders the newsletter admin page under the Marketing.Manage policy. The page has a range
 * picker, a test-send form, buttons that trigger a real daily or weekly send, KPI tiles, an SVG
 * line chart of per-day sends, opens and clicks, a top-clicked stories table and per-kind delivery
 * stats. ReloadAsync fetches four datasets from IGarreLorApiClient for a window that ends now and
 * spans _rangeDays, and stores them in fields that the render helpers read. It runs on
 * initialization, on a range change, on retry and after a successful run. The send-test and
 * run-now handlers each guard against re-entry with their own field, re-render before and after
 * the awaited call, and report outcomes through toasts, logs, telemetry and a result field shown
 * inline. Every section and element helper wraps its output in a region so its sequence numbers
 * can restart at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Management;

// "Newsletters" product tab under /management. Gated, like every other
// product tab, on the Marketing.Manage policy alone.
//
// Composes the shared management chrome: AuthGate around the body and the
// os-page back-header. The chart stays hand-rolled with SVG because the
// eyeballing-trend pattern beats pulling in a chart library for one
// three-line series.
[Route("/management/newsletters")]
public class Newsletters : ComponentBase
{
    // CSS isolation scope shared with the component's stylesheet.
    private const string ScopeAttribute = "b-1afd53m435";

    /// <summary>
    /// Used only by the header's back button.
    /// </summary>
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ILogger<Newsletters> Logger { get; set; } = null!;
    /// <summary>
    /// Supplies the localized text for the error strip, the delivery section and all toasts; the
    /// other labels on the page are literal English.
    /// </summary>
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    /// <summary>
    /// Receives only failures that ApiAuthorizationDenial.IsDenial does not classify as denials;
    /// denials are logged at Debug level and go nowhere else.
    /// </summary>
    [Inject] private IClientTelemetry Telemetry { get; set; } = null!;
    /// <summary>
    /// Read only for diagnostics: the sign-in flag and the current user's Sub are written into log
    /// and telemetry properties.
    /// </summary>
    [Inject] private IAuthState AuthState { get; set; } = null!;
    /// <summary>
    /// Source of all page data and of both kinds of send; it is called only from ReloadAsync,
    /// SendTestAsync and RunNowAsync.
    /// </summary>
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    /// <summary>
    /// Number of days back from now that the stats cover. The header select offers 7, 30 and 90 and
    /// writes here before reloading. ReloadAsync uses it as a since/until date pair and, for
    /// delivery insights, as a raw day count.
    /// </summary>
    private int _rangeDays = 30;
    /// <summary>
    /// Starts true so the first render, which happens before any data arrives, shows the loading
    /// line instead of tiles built from null fields.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set by ReloadAsync's catch and cleared by its next success; while true, the error strip with
    /// a retry button renders above the action sections.
    /// </summary>
    private bool _loadFailed;
    /// <summary>
    /// Guards SendTestAsync against re-entry and drives the test button's disabled state and its
    /// Sending label.
    /// </summary>
    private bool _sendingTest;
    /// <summary>
    /// Null until the first successful overview fetch; the KPI tiles read it through
    /// null-conditional access, so they render blank values rather than throwing.
    /// </summary>
    private NewsletterAdminOverviewDto? _overview;
    /// <summary>
    /// While null, the delivery section shows its unavailable message instead of tiles.
    /// </summary>
    private NewsletterDeliveryInsightsDto? _deliveryInsights;
    /// <summary>
    /// Latest test-send response; cleared at the start of each send so a stale result never sits
    /// beside the Sending label.
    /// </summary>
    private NewsletterSendTestResultDto? _lastTestResult;
    /// <summary>
    /// Equals the value of the first option in the kind select, so the select and the request agree
    /// before the user picks anything.
    /// </summary>
    private string? _testKind = "daily";

    // Trigger-now controls state. _runningNow names the in-flight kind so the
    // two buttons can both grey out without sharing one spinner.
    private string? _runningNow;
    /// <summary>
    /// RunNowAsync clears both this and _lastRunError at the start of a run; RenderRunNow checks
    /// the summary first, so the summary wins if both are ever set.
    /// </summary>
    private NewsletterRunSummaryDto? _lastRunSummary;
    private string? _lastRunError;
    /// <summary>
    /// Start as empty lists rather than null, so the chart and the table can test Count directly
    /// and show their empty-state text.
    /// </summary>
    private List<NewsletterAdminDailyPointDto> _byDay = new();
    private List<NewsletterAdminTopStoryDto> _topStories = new();

    /// <summary>
    /// The page title is emitted outside AuthGate; everything else is handed to AuthGate as child
    /// content, together with the policy name and the test id for its denied state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Newsletters — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(3);
        // The policy is passed by name as a string; what renders for users who lack it is decided
        // inside AuthGate.
        builder.AddComponentParameter(4, "Policy", "Marketing.Manage");
        builder.AddComponentParameter(5, "DeniedTestId", "management-gate-denied");
        // The method group becomes a RenderFragment, so RenderBody runs when AuthGate renders its
        // child content, not at this point.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the page: the header, the optional error strip, and then the two action sections,
    /// which render whether or not data is loading. The four data sections follow only once
    /// _loading is false.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "newsletters-admin os-page");
        builder.AddAttribute(2, "data-testid", "management-newsletters-page");
        // ScopeAttribute goes on every element so the isolated stylesheet's selectors match; the
        // literal markup strings carry the same attribute inline.
        builder.AddAttribute(3, ScopeAttribute);

        RenderHeader(builder);

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "os-page__content");
        builder.AddAttribute(12, ScopeAttribute);

        // The strip sits above the action sections. Because _loading is false after a failed load,
        // the data sections below still render from whatever the fields held before.
        if (_loadFailed)
            RenderLoadFailed(builder);

        RenderSendTest(builder);
        RenderRunNow(builder);

        // While loading, one line replaces all four data sections, so a range change briefly hides
        // the previous tiles and chart.
        if (_loading)
        {
            builder.AddMarkupContent(20, "<p class=\"newsletters-admin__loading\" b-1afd53m435>Loading…</p>");
        }
        else
        {
            RenderKpiTiles(builder);
            RenderChart(builder);
            RenderTopStories(builder);
            RenderDeliveryInsights(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the back button, the page heading and the range picker. OpenRegion gives this helper
    /// its own sequence-number space, so numbering from 0 does not clash with RenderBody's numbers.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "os-page__header");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "os-page__back-btn");
        builder.AddAttribute(5, "type", "button");
        // The back button navigates to /admin.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(7, "aria-label", "Back to management");
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddMarkupContent(9, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-1afd53m435><path d=\"M19 12H5M12 5l-7 7 7 7\" b-1afd53m435></path></svg>");
        builder.CloseElement();

        builder.AddMarkupContent(10, "<div class=\"os-page__header-text\" b-1afd53m435><h1 class=\"os-page__title\" b-1afd53m435>Newsletters</h1></div>");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "newsletters-admin__range");
        builder.AddAttribute(13, ScopeAttribute);
        builder.OpenElement(14, "label");
        builder.AddAttribute(15, ScopeAttribute);
        builder.AddContent(16, "Range ");
        builder.OpenElement(17, "select");
        builder.AddAttribute(18, "class", "os-input");
        // BindConverter turns the int into the string that the select compares with each option's
        // value, so 30 selects the "Last 30 days" option.
        builder.AddAttribute(19, "value", BindConverter.FormatValue(_rangeDays));
        // CreateBinder parses the chosen option's string back to an int before the lambda runs.
        // The reload is awaited inside the change handler, so one selection yields the loading
        // state and then the refreshed data.
        builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, async (int value) =>
        {
            _rangeDays = value;
            await ReloadAsync();
        }, _rangeDays));
        // Marks value as the attribute the browser changes through onchange, which keeps the
        // rendered value and the DOM in step for two-way binding.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(21, ScopeAttribute);
        RenderOption(builder, "7", "Last 7 days");
        RenderOption(builder, "30", "Last 30 days");
        RenderOption(builder, "90", "Last 90 days");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static because it reads no instance state. The region lets consecutive calls reuse the same
    /// sequence numbers without confusing the diff.
    /// </summary>
    private static void RenderOption(RenderTreeBuilder builder, string value, string text)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value", value);
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The retry button calls ReloadAsync directly, and aria-live polite lets screen readers
    /// announce the strip when it appears. The heading and body use the same localized keys as the
    /// failure toast.
    /// </summary>
    private void RenderLoadFailed(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section newsletters-admin__error-strip");
        builder.AddAttribute(2, "aria-live", "polite");
        builder.AddAttribute(3, ScopeAttribute);

        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "os-page__section-heading");
        builder.AddAttribute(6, ScopeAttribute);
        builder.AddContent(7, L["Admin_LoadFailed_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(8, "p");
        builder.AddAttribute(9, ScopeAttribute);
        builder.AddContent(10, L["Admin_LoadFailed_Body"].Value);
        builder.CloseElement();

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "os-btn os-btn-outline");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        builder.AddAttribute(15, ScopeAttribute);
        builder.AddContent(16, L["Admin_RetryButton"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the kind select and the submit button and, once SendTestAsync holds a response, a
    /// success or failure line below them.
    /// </summary>
    private void RenderSendTest(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "data-testid", "newsletters-send-test");
        builder.AddAttribute(3, "aria-labelledby", "send-test-heading");
        builder.AddAttribute(4, ScopeAttribute);
        builder.AddMarkupContent(5, "<h2 id=\"send-test-heading\" class=\"os-page__section-heading newsletters-admin__section-title\" b-1afd53m435>Send a test to me</h2>");
        builder.AddMarkupContent(6, "<p class=\"newsletters-admin__section-intro\" b-1afd53m435>\r\n                    Dispatches the rendered template to your own email address.\r\n                    No send-log row is written and the embedded URLs all point at\r\n                    <code b-1afd53m435>about:blank</code> — the test is for visual review.\r\n                </p>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "newsletters-admin__send-test-controls");
        builder.AddAttribute(9, ScopeAttribute);

        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "class", "os-input");
        builder.AddAttribute(12, "data-testid", "newsletters-send-test-kind");
        builder.AddAttribute(13, "value", BindConverter.FormatValue(_testKind));
        // The string binder writes the chosen option value straight into _testKind; changing the
        // kind triggers no reload.
        builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => _testKind = value, _testKind));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(15, ScopeAttribute);
        RenderOption(builder, "daily", "Daily Story-of-the-Day");
        RenderOption(builder, "weekly", "Weekly Tuesday digest");
        builder.CloseElement();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "os-btn os-btn--primary");
        builder.AddAttribute(19, "data-testid", "newsletters-send-test-submit");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendTestAsync));
        // Blazor omits a boolean attribute whose value is false, so the button is enabled whenever
        // no test is in flight.
        builder.AddAttribute(21, "disabled", _sendingTest);
        builder.AddAttribute(22, ScopeAttribute);
        builder.AddContent(23, _sendingTest ? "Sending…" : "Send test");
        builder.CloseElement();

        builder.CloseElement();

        // Nothing is shown while a send is in flight, because SendTestAsync nulls the result
        // first, and nothing is shown when the API returned no body.
        if (_lastTestResult is not null)
        {
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "newsletters-admin__send-test-result " + (_lastTestResult.Sent ? "ok" : "err"));
            builder.AddAttribute(26, "data-testid", "newsletters-send-test-result");
            builder.AddAttribute(27, ScopeAttribute);
            if (_lastTestResult.Sent)
            {
                builder.AddContent(28, "Sent — featured story ");
                builder.OpenElement(29, "a");
                // The link is built from the slug alone; with a null slug it points at /stories/.
                builder.AddAttribute(30, "href", "/stories/" + _lastTestResult.StorySlug);
                builder.AddAttribute(31, ScopeAttribute);
                builder.AddContent(32, _lastTestResult.StorySlug);
                builder.CloseElement();
                builder.AddContent(33, ".");
            }
            else
            {
                builder.AddContent(34, "Send failed: ");
                // A failed response without a reason still gets a readable line.
                builder.AddContent(35, _lastTestResult.Reason ?? "unknown reason");
                builder.AddContent(36, ".");
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws both run buttons through RenderRunButton, then a single result line. Only the button
    /// whose kind equals _runningNow shows the running label.
    /// </summary>
    private void RenderRunNow(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "data-testid", "newsletters-run-now");
        builder.AddAttribute(3, "aria-labelledby", "run-now-heading");
        builder.AddAttribute(4, ScopeAttribute);
        builder.AddMarkupContent(5, "<h2 id=\"run-now-heading\" class=\"os-page__section-heading newsletters-admin__section-title\" b-1afd53m435>Run a real send now</h2>");
        builder.AddMarkupContent(6, "<p class=\"newsletters-admin__section-intro\" b-1afd53m435>\r\n                    Bypasses the timer and dispatches the chosen newsletter to\r\n                    <strong b-1afd53m435>every enabled subscriber</strong> immediately. Per-recipient\r\n                    idempotency in <code b-1afd53m435>NewsletterSendLog</code> protects against\r\n                    double-sends if the timer also fires the same day. Use sparingly\r\n                    — these are real emails to real people.\r\n                </p>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "newsletters-admin__send-test-controls");
        builder.AddAttribute(9, ScopeAttribute);
        RenderRunButton(builder, "newsletters-run-daily-now", RunDailyNowAsync, _runningNow == "daily" ? "Running…" : "Run daily now");
        RenderRunButton(builder, "newsletters-run-weekly-now", RunWeeklyNowAsync, _runningNow == "weekly" ? "Running…" : "Run weekly now");
        builder.CloseElement();

        // The summary is checked first, so the error line appears only when no summary is held.
        if (_lastRunSummary is not null)
        {
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "newsletters-admin__send-test-result ok");
            builder.AddAttribute(12, "data-testid", "newsletters-run-now-result");
            builder.AddAttribute(13, ScopeAttribute);
            // Example: 100 considered, 90 sent, 6 already-sent, 2 no-story, 1 send-failed and 1
            // error read "Run complete — 100 considered, 90 sent, 6 already-sent, 2 no-story, 1
            // send-failed, 1 errors."
            builder.AddContent(14,
                $"Run complete — {_lastRunSummary.Considered} considered, {_lastRunSummary.Sent} sent, " +
                $"{_lastRunSummary.SkippedAlreadySent} already-sent, {_lastRunSummary.SkippedNoStory} no-story, " +
                $"{_lastRunSummary.SkippedSendFailed} send-failed, {_lastRunSummary.Errors} errors.");
            builder.CloseElement();
        }
        else if (_lastRunError is not null)
        {
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "newsletters-admin__send-test-result err");
            builder.AddAttribute(17, "data-testid", "newsletters-run-now-result");
            builder.AddAttribute(18, ScopeAttribute);
            builder.AddContent(19, "Run failed: ");
            builder.AddContent(20, _lastRunError);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Takes the handler and the label from the caller so that one helper draws both buttons.
    /// </summary>
    private void RenderRunButton(RenderTreeBuilder builder, string testId, Func<Task> onClick, string text)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "os-btn os-btn--primary");
        builder.AddAttribute(3, "data-testid", testId);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // Passes the string itself: a null value drops the attribute and any non-null kind adds
        // it. This is how both buttons end up disabled while either run is in flight.
        builder.AddAttribute(5, "disabled", _runningNow);
        builder.AddAttribute(6, ScopeAttribute);
        builder.AddContent(7, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Open rate and click-through rate both divide by TotalSends. With no overview, the ?? 0
    /// fallbacks make FormatRate return a dash and the plain counts render empty.
    /// </summary>
    private void RenderKpiTiles(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section newsletters-admin__tiles");
        builder.AddAttribute(2, "aria-labelledby", "kpi-heading");
        builder.AddAttribute(3, ScopeAttribute);
        builder.AddMarkupContent(4, "<h2 id=\"kpi-heading\" class=\"os-page__section-heading newsletters-admin__section-title\" b-1afd53m435>Key metrics</h2>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "newsletters-admin__tiles-grid");
        builder.AddAttribute(7, ScopeAttribute);

        // When _overview is null, the value is null and the sub text interpolates to " daily ·
        // weekly" with the numbers missing.
        RenderTile(builder, "kpi-sends", "Total sends",
            _overview?.TotalSends.ToString("N0"),
            $"{_overview?.DailySends.ToString("N0")} daily · {_overview?.WeeklySends.ToString("N0")} weekly");
        // For example, 240 unique opens over 1,000 sends show 24%.
        RenderTile(builder, "kpi-opens", "Open rate",
            FormatRate(_overview?.UniqueOpens ?? 0, _overview?.TotalSends ?? 0),
            $"{_overview?.UniqueOpens.ToString("N0")} unique opens");
        RenderTile(builder, "kpi-ctr", "Click-through rate",
            FormatRate(_overview?.UniqueClickedSends ?? 0, _overview?.TotalSends ?? 0),
            $"{_overview?.UniqueClickedSends.ToString("N0")} sends with clicks");
        RenderTile(builder, "kpi-clicks", "Total clicks",
            _overview?.TotalClicks.ToString("N0"),
            "Including re-clicks of the same link");

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared by the KPI and delivery sections. A null value renders an empty value div, while a
    /// null sub omits the sub-line element entirely.
    /// </summary>
    private static void RenderTile(RenderTreeBuilder builder, string testId, string label, string? value, string? sub)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "newsletters-admin__tile");
        builder.AddAttribute(2, "data-testid", testId);
        builder.AddAttribute(3, ScopeAttribute);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "newsletters-admin__tile-label");
        builder.AddAttribute(6, ScopeAttribute);
        builder.AddContent(7, label);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "newsletters-admin__tile-value");
        builder.AddAttribute(10, ScopeAttribute);
        builder.AddContent(11, value);
        builder.CloseElement();

        if (sub is not null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "newsletters-admin__tile-sub");
            builder.AddAttribute(14, ScopeAttribute);
            builder.AddContent(15, sub);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Computes one maximum across all three series so sends, opens and clicks share a vertical
    /// scale, then turns each series into a polyline point string with BuildPolyline.
    /// </summary>
    private void RenderChart(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section newsletters-admin__chart");
        builder.AddAttribute(2, "aria-labelledby", "chart-heading");
        builder.AddAttribute(3, ScopeAttribute);
        builder.AddMarkupContent(4, "<h2 id=\"chart-heading\" class=\"os-page__section-heading newsletters-admin__section-title\" b-1afd53m435>Sends · opens · clicks per day</h2>");

        if (_byDay.Count == 0)
        {
            builder.AddMarkupContent(5, "<p class=\"newsletters-admin__empty\" b-1afd53m435>No newsletter sends in this range yet.</p>");
        }
        else
        {
            var max = MaxAcrossSeries(_byDay);
            builder.OpenElement(6, "svg");
            builder.AddAttribute(7, "class", "newsletters-admin__svg");
            // BuildPolyline's constants assume this fixed 600 by 200 coordinate space, so changing
            // one means changing the other.
            builder.AddAttribute(8, "viewBox", "0 0 600 200");
            builder.AddAttribute(9, "preserveAspectRatio", "none");
            builder.AddAttribute(10, ScopeAttribute);
            // These stroke colours are repeated in the legend markup below, and the two must
            // change together to stay matched.
            RenderSeries(builder, BuildPolyline(_byDay, p => p.Sends, max), "#1b6ec2");
            RenderSeries(builder, BuildPolyline(_byDay, p => p.Opens, max), "#16a34a");
            RenderSeries(builder, BuildPolyline(_byDay, p => p.Clicks, max), "#ea580c");
            builder.CloseElement();

            builder.AddMarkupContent(11, "<div class=\"newsletters-admin__legend\" b-1afd53m435><span b-1afd53m435><span class=\"newsletters-admin__chip\" style=\"background:#1b6ec2\" b-1afd53m435></span> Sends</span>\r\n                            <span b-1afd53m435><span class=\"newsletters-admin__chip\" style=\"background:#16a34a\" b-1afd53m435></span> Opens</span>\r\n                            <span b-1afd53m435><span class=\"newsletters-admin__chip\" style=\"background:#ea580c\" b-1afd53m435></span> Clicks</span></div>");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "newsletters-admin__axis");
            builder.AddAttribute(14, ScopeAttribute);
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, ScopeAttribute);
            // The axis labels take the first and last points as the API returned them, formatted
            // in the current culture. They read as start and end dates only if the list is in day
            // order.
            builder.AddContent(17, _byDay.First().Day.ToString("MMM d"));
            builder.CloseElement();
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, ScopeAttribute);
            builder.AddContent(20, _byDay.Last().Day.ToString("MMM d"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// fill none keeps the browser from filling the polyline as if it were a closed shape.
    /// </summary>
    private static void RenderSeries(RenderTreeBuilder builder, string points, string colour)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "polyline");
        builder.AddAttribute(1, "points", points);
        builder.AddAttribute(2, "fill", "none");
        builder.AddAttribute(3, "stroke", colour);
        builder.AddAttribute(4, "stroke-width", "2");
        builder.AddAttribute(5, ScopeAttribute);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Reuses the chart section class for layout. Rows keep the API's order, and each bar's width
    /// is relative to the most-clicked story in the list, not to total clicks.
    /// </summary>
    private void RenderTopStories(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section newsletters-admin__chart");
        builder.AddAttribute(2, "aria-labelledby", "top-clicked-heading");
        builder.AddAttribute(3, ScopeAttribute);
        builder.AddMarkupContent(4, "<h2 id=\"top-clicked-heading\" class=\"os-page__section-heading newsletters-admin__section-title\" b-1afd53m435>Top clicked stories</h2>");

        if (_topStories.Count == 0)
        {
            builder.AddMarkupContent(5, "<p class=\"newsletters-admin__empty\" b-1afd53m435>No newsletter clicks yet in this range.</p>");
        }
        else
        {
            // Max throws on an empty sequence; the Count check above keeps it from running in that
            // case.
            var maxClicks = _topStories.Max(s => s.ClickCount);
            builder.OpenElement(6, "table");
            builder.AddAttribute(7, "class", "newsletters-admin__table");
            builder.AddAttribute(8, ScopeAttribute);
            builder.AddMarkupContent(9, "<thead b-1afd53m435><tr b-1afd53m435><th b-1afd53m435>Story</th>\r\n                                    <th b-1afd53m435>Clicks</th>\r\n                                    <th b-1afd53m435>Last clicked</th>\r\n                                    <th b-1afd53m435></th></tr></thead>");
            builder.OpenElement(10, "tbody");
            builder.AddAttribute(11, ScopeAttribute);
            foreach (var story in _topStories)
            {
                // The guard avoids dividing by zero when every listed story has 0 clicks. Example:
                // 40 clicks against a top of 160 gives a 25% bar.
                var widthPct = maxClicks == 0 ? 0 : (int)Math.Round(story.ClickCount * 100.0 / maxClicks);
                builder.OpenElement(12, "tr");
                builder.AddAttribute(13, "data-testid", "top-clicked-row");
                builder.AddAttribute(14, ScopeAttribute);

                builder.OpenElement(15, "td");
                builder.AddAttribute(16, ScopeAttribute);
                builder.OpenElement(17, "a");
                builder.AddAttribute(18, "href", "/stories/" + story.Slug);
                builder.AddAttribute(19, ScopeAttribute);
                builder.AddContent(20, story.Title);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(21, "td");
                builder.AddAttribute(22, ScopeAttribute);
                builder.AddContent(23, story.ClickCount.ToString("N0"));
                builder.CloseElement();

                builder.OpenElement(24, "td");
                builder.AddAttribute(25, ScopeAttribute);
                // Formatted in the current culture, with no time-zone conversion applied to
                // LastClickedAt.
                builder.AddContent(26, story.LastClickedAt.ToString("MMM d, HH:mm"));
                builder.CloseElement();

                builder.OpenElement(27, "td");
                builder.AddAttribute(28, "class", "newsletters-admin__bar-cell");
                builder.AddAttribute(29, ScopeAttribute);
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "newsletters-admin__bar");
                builder.AddAttribute(32, "style", $"width: {widthPct}%");
                builder.AddAttribute(33, ScopeAttribute);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes one heading and one tile grid per entry in ByKind, in the API's order. Test ids embed
    /// the kind, for example delivery-weekly-bounced.
    /// </summary>
    private void RenderDeliveryInsights(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section newsletters-admin__delivery");
        builder.AddAttribute(2, "data-testid", "newsletters-delivery-insights");
        builder.AddAttribute(3, "aria-labelledby", "delivery-heading");
        builder.AddAttribute(4, ScopeAttribute);

        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "id", "delivery-heading");
        builder.AddAttribute(7, "class", "os-page__section-heading newsletters-admin__section-title");
        builder.AddAttribute(8, ScopeAttribute);
        builder.AddContent(9, L["Newsletter_Delivery_Heading"].Value);
        builder.CloseElement();

        if (_deliveryInsights is null)
        {
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "newsletters-admin__empty");
            builder.AddAttribute(12, ScopeAttribute);
            builder.AddContent(13, L["Newsletter_Delivery_Unavailable"].Value);
            builder.CloseElement();
        }
        else
        {
            foreach (var stats in _deliveryInsights.ByKind)
            {
                builder.OpenElement(14, "h3");
                builder.AddAttribute(15, "class", "newsletters-admin__delivery-kind");
                builder.AddAttribute(16, "data-testid", "delivery-kind-" + stats.Kind);
                builder.AddAttribute(17, ScopeAttribute);
                // Any kind other than "weekly" gets the daily label.
                builder.AddContent(18, stats.Kind == "weekly"
                    ? L["Newsletter_Delivery_Weekly"].Value
                    : L["Newsletter_Delivery_Daily"].Value);
                builder.CloseElement();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "newsletters-admin__tiles-grid");
                builder.AddAttribute(21, ScopeAttribute);

                RenderTile(builder, $"delivery-{stats.Kind}-sent",
                    L["Newsletter_Delivery_Sent"].Value,
                    stats.Sent.ToString("N0"),
                    null);
                // Delivery and bounce rates divide by Sent, while the open and click rates below
                // divide by Delivered. Example: 500 sent, 480 delivered and 120 opened show a 96%
                // delivery rate and a 25% open rate.
                RenderTile(builder, $"delivery-{stats.Kind}-delivered",
                    L["Newsletter_Delivery_Delivered"].Value,
                    stats.Delivered.ToString("N0"),
                    $"{L["Newsletter_Delivery_DeliveryRate"].Value}: {FormatRate(stats.Delivered, stats.Sent)}");
                RenderTile(builder, $"delivery-{stats.Kind}-bounced",
                    L["Newsletter_Delivery_Bounced"].Value,
                    stats.Bounced.ToString("N0"),
                    $"{L["Newsletter_Delivery_BounceRate"].Value}: {FormatRate(stats.Bounced, stats.Sent)}");
                RenderTile(builder, $"delivery-{stats.Kind}-spam",
                    L["Newsletter_Delivery_Spam"].Value,
                    stats.SpamReported.ToString("N0"),
                    null);
                RenderTile(builder, $"delivery-{stats.Kind}-opened",
                    L["Newsletter_Delivery_Opened"].Value,
                    stats.Opened.ToString("N0"),
                    $"{L["Newsletter_Delivery_OpenRate"].Value}: {FormatRate(stats.Opened, stats.Delivered)}");
                RenderTile(builder, $"delivery-{stats.Kind}-clicked",
                    L["Newsletter_Delivery_Clicked"].Value,
                    stats.Clicked.ToString("N0"),
                    $"{L["Newsletter_Delivery_ClickRate"].Value}: {FormatRate(stats.Clicked, stats.Delivered)}");

                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The same ReloadAsync also serves range changes, retry and the refresh after a successful
    /// run.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await ReloadAsync();
    }

    /// <summary>
    /// Refetches all four datasets for the current range. It sets _loading and re-renders first so
    /// the loading line shows during the awaits; the finally block clears it and re-renders
    /// whatever the outcome.
    /// </summary>
    private async Task ReloadAsync()
    {
        // Captured before any await so logs and telemetry describe the sign-in state when the load
        // began, even if it changes meanwhile.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Newsletters OnInitializedAsync — loading data signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart, AuthState.CurrentUser?.Sub);

        _loading = true;
        StateHasChanged();
        try
        {
            // The window ends at the current UTC time; with _rangeDays at 30, a call at noon
            // covers from noon thirty days earlier up to now.
            var until = DateTime.UtcNow;
            var since = until.AddDays(-_rangeDays);
            // The fetches run one after another. If one throws, the later ones are skipped and the
            // fields they would set keep their previous values.
            _overview = await Api.GetNewsletterAdminOverviewAsync(since, until);
            var byDay = await Api.GetNewsletterSendHistoryByDayAsync(since, until);
            // Copied into lists so the render code can use Count, First and Last.
            _byDay = byDay.ToList();
            var topStories = await Api.GetNewsletterTopClickedStoriesAsync(since, until, limit: 10);
            _topStories = topStories.ToList();
            // Delivery insights take the day count rather than the since/until pair, so their
            // window is worked out by the API.
            _deliveryInsights = await Api.GetNewsletterDeliveryInsightsAsync(_rangeDays);
            _loadFailed = false;
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            // Exceptions that ApiAuthorizationDenial classifies as denials are logged at Debug and
            // kept out of telemetry; any other exception is logged as an error and captured with
            // page and sign-in properties.
            if (ApiAuthorizationDenial.IsDenial(ex))
                Logger.LogDebug(ex,
                    "Newsletters OnInitializedAsync — load failed signedIn={SignedIn} sub={Sub}",
                    wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            else
            {
                Logger.LogError(ex,
                    "Newsletters OnInitializedAsync — load failed signedIn={SignedIn} sub={Sub}",
                    wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
                {
                    ["page"] = "/management/newsletters",
                    ["signedInAtStart"] = wasLoggedInAtStart,
                    ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)",
                });
            }
            // The toast is shown for denials and other failures alike; the ticks suffix gives each
            // toast a distinct id.
            Toast.Show(new ToastNotification(
                $"newsletters-load-failed-{DateTime.UtcNow.Ticks}",
                L["Admin_LoadFailed_Title"],
                L["Admin_LoadFailed_Body"],
                null, "error"));
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Posts a test send for the selected kind and reports the outcome both inline, through
    /// _lastTestResult, and by toast.
    /// </summary>
    private async Task SendTestAsync()
    {
        // Drops clicks that arrive while a send is already in flight, including any that land
        // before the disabled attribute reaches the browser.
        if (_sendingTest) return;
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        _sendingTest = true;
        _lastTestResult = null;
        StateHasChanged();
        try
        {
            _lastTestResult = await Api.SendNewsletterTestAsync(
                new NewsletterSendTestRequestDto(_testKind, null));
            // A null response also takes the else branch and is reported as skipped with the
            // unknown-reason text. The inline result then stays hidden because _lastTestResult is
            // null.
            if (_lastTestResult?.Sent is true)
            {
                Logger.LogInformation(
                    "Newsletters SendTestAsync ok kind={Kind} story={Story}",
                    _testKind, _lastTestResult.StorySlug);
                Toast.Show(new ToastNotification(
                    $"newsletter-test-ok-{DateTime.UtcNow.Ticks}",
                    L["Newsletters_SendTest_ToastSuccess_Title"],
                    string.Format(L["Newsletters_SendTest_ToastSuccess_Body"].Value,
                        _lastTestResult.StorySlug ?? string.Empty),
                    null, "system"));
            }
            else
            {
                Logger.LogWarning(
                    "Newsletters SendTestAsync rejected kind={Kind} reason={Reason}",
                    _testKind, _lastTestResult?.Reason);
                Toast.Show(new ToastNotification(
                    $"newsletter-test-skip-{DateTime.UtcNow.Ticks}",
                    L["Newsletters_SendTest_ToastSkipped_Title"],
                    string.Format(L["Newsletters_SendTest_ToastSkipped_Body"].Value,
                        _lastTestResult?.Reason ?? L["Newsletters_UnknownReason"].Value),
                    null, "error"));
            }
        }
        catch (Exception ex)
        {
            if (ApiAuthorizationDenial.IsDenial(ex))
                Logger.LogDebug(ex,
                    "Newsletters SendTestAsync failed kind={Kind} signedInAtStart={SignedIn} sub={Sub}",
                    _testKind, wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            else
            {
                Logger.LogError(ex,
                    "Newsletters SendTestAsync failed kind={Kind} signedInAtStart={SignedIn} sub={Sub}",
                    _testKind, wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
                {
                    ["page"] = "/management/newsletters",
                    ["action"] = "send-test",
                    ["kind"] = _testKind,
                });
            }
            // Unlike a rejected send, an exception leaves _lastTestResult null, so only this toast
            // reports it.
            Toast.Show(new ToastNotification(
                $"newsletter-test-err-{DateTime.UtcNow.Ticks}",
                L["Newsletters_SendTest_ToastFailed_Title"],
                L["Newsletters_SendTest_ToastFailed_Body"],
                null, "error"));
        }
        finally
        {
            _sendingTest = false;
            StateHasChanged();
        }
    }

    // Real send across every enabled subscriber. Maps the click on the
    // appropriate Trigger*NowAsync client method and surfaces a per-outcome
    // summary so adjacent skips (already-sent / no-story / send-failed) are
    // visible alongside Sent/Errors. Re-loads the overview tiles on success so
    // newly-minted SendLogs show up in totals + chart without a manual refresh.
    private Task RunDailyNowAsync() => RunNowAsync("daily", Api.RunNewsletterDailyNowAsync);
    private Task RunWeeklyNowAsync() => RunNowAsync("weekly", Api.RunNewsletterWeeklyNowAsync);

    /// <summary>
    /// Shared by both run buttons: trigger is the client method for the kind, and kind names the
    /// run in state, logs, toast titles and telemetry.
    /// </summary>
    private async Task RunNowAsync(
        string kind,
        Func<CancellationToken, Task<NewsletterRunSummaryDto?>> trigger)
    {
        // Allows one run at a time across both kinds, so a click on either button is ignored while
        // any run is in flight.
        if (_runningNow is not null) return;
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        _runningNow = kind;
        _lastRunSummary = null;
        _lastRunError = null;
        StateHasChanged();
        try
        {
            // No cancellation is requested from this page, so the awaited call ends only when the
            // API responds or throws.
            var summary = await trigger(CancellationToken.None);
            if (summary is null)
            {
                // A null body means the function rejected the call; surface it
                // as a toast and log it.
                _lastRunError = L["Newsletters_RunNow_ToastFailed_Body"].Value;
                Logger.LogWarning("Newsletters RunNowAsync kind={Kind} returned null body — function rejected.", kind);
                Toast.Show(new ToastNotification(
                    $"newsletter-run-skip-{DateTime.UtcNow.Ticks}",
                    string.Format(L["Newsletters_RunNow_ToastFailed_Title"].Value, kind),
                    L["Newsletters_RunNow_ToastFailed_Body"],
                    null, "error"));
                // Returning here still runs the finally block, which clears _runningNow and
                // re-renders.
                return;
            }
            _lastRunSummary = summary;
            // Example: 6 already-sent, 2 no-story and 1 send-failed give a skipped count of 9 for
            // the log line and the toast body.
            var skipped = summary.SkippedAlreadySent + summary.SkippedNoStory + summary.SkippedSendFailed;
            Logger.LogInformation(
                "Newsletters RunNowAsync ok kind={Kind} considered={Considered} sent={Sent} skipped={Skipped} errors={Errors}",
                kind, summary.Considered, summary.Sent, skipped, summary.Errors);
            Toast.Show(new ToastNotification(
                $"newsletter-run-ok-{DateTime.UtcNow.Ticks}",
                string.Format(L["Newsletters_RunNow_ToastSuccess_Title"].Value, kind),
                string.Format(L["Newsletters_RunNow_ToastSuccess_Body"].Value,
                    summary.Sent, skipped, summary.Errors),
                null, "system"));
            // The reload runs while _runningNow is still set, so both run buttons stay disabled
            // until the refreshed stats arrive. ReloadAsync catches its own failures, so a failed
            // refresh is reported by its own toast rather than as a failed run.
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            // Exceptions set the same localized text as a null body, so the inline line never
            // shows exception details.
            _lastRunError = L["Newsletters_RunNow_ToastFailed_Body"].Value;
            if (ApiAuthorizationDenial.IsDenial(ex))
                Logger.LogDebug(ex,
                    "Newsletters RunNowAsync failed kind={Kind} signedInAtStart={SignedIn} sub={Sub}",
                    kind, wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            else
            {
                Logger.LogError(ex,
                    "Newsletters RunNowAsync failed kind={Kind} signedInAtStart={SignedIn} sub={Sub}",
                    kind, wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
                await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
                {
                    ["page"] = "/management/newsletters",
                    ["action"] = "run-now",
                    ["kind"] = kind,
                });
            }
            Toast.Show(new ToastNotification(
                $"newsletter-run-err-{DateTime.UtcNow.Ticks}",
                string.Format(L["Newsletters_RunNow_ToastFailed_Title"].Value, kind),
                L["Newsletters_RunNow_ToastFailed_Body"],
                null, "error"));
        }
        finally
        {
            _runningNow = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns a dash when the denominator is 0; otherwise it returns a whole percentage rounded
    /// with Math.Round's default to-even rule. For example, 37 of 120 is 30.83 and shows 31%, while
    /// 1 of 8 is 12.5 and shows 12%. Results above 100% are not clamped.
    /// </summary>
    private static string FormatRate(int numerator, int denominator)
    {
        if (denominator == 0) return "—";
        var pct = (int)Math.Round(numerator * 100.0 / denominator);
        return $"{pct}%";
    }

    // Hand-rolled SVG line chart for the per-day series: a single inline
    // render with a viewBox and a polyline per series.

    private static int MaxAcrossSeries(IList<NewsletterAdminDailyPointDto> points)
    {
        // Returns the largest value in any of the three series, floored at 1 so BuildPolyline's
        // division by max is never by zero. When every day is all zeros the result is 1 and each
        // line runs along the bottom; the empty case returns 1 for the same reason.
        if (points.Count == 0) return 1;
        var vMax = 0;
        foreach (var p in points)
        {
            if (p.Sends > vMax) vMax = p.Sends;
            if (p.Opens > vMax) vMax = p.Opens;
            if (p.Clicks > vMax) vMax = p.Clicks;
        }
        return Math.Max(vMax, 1);
    }

    // viewBox is "0 0 600 200" and `preserveAspectRatio="none"` so the chart
    // stretches to whatever width its container allows. Each polyline is its
    // own series the caller renders in a different stroke colour.
    private static string BuildPolyline(
        IList<NewsletterAdminDailyPointDto> points,
        Func<NewsletterAdminDailyPointDto, int> selector,
        int max)
    {
        // An empty input gives an empty points string, which draws nothing.
        if (points.Count == 0) return string.Empty;
        var n = points.Count;
        // Ten units of padding top and bottom leave 180 for the plot, so a value equal to max
        // lands at y 10 and a zero at y 190. SVG y grows downward, which is why the result is
        // subtracted from 200.
        var pad = 10.0;
        var plotH = 200.0 - pad * 2;
        var sb = new StringBuilder(n * 12);
        for (var i = 0; i < n; i++)
        {
            // Points spread evenly across 600 units, so 4 days give x values of 0, 200, 400 and
            // 600. Math.Max stops a single day from dividing by zero and places it at x 0.
            var x = i * (600.0 / Math.Max(n - 1, 1));
            // Example: a value of 50 with max 200 gives y = 200 - 0.25 * 180 - 10 = 145.
            var y = 200.0 - (selector(points[i]) / (double)max) * plotH - pad;
            if (i > 0) sb.Append(' ');
            // Invariant culture keeps the decimal separator a dot; a culture that uses a comma
            // would collide with the comma that separates x from y.
            sb.Append(x.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
            sb.Append(',');
            sb.Append(y.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
        }
        return sb.ToString();
    }
}
