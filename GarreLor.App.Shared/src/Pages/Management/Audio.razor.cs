/*
 * Renders the management page for audio analytics, building its whole render tree in code and
 * wrapping it in an AuthGate that is given the "Catalogue.Manage" policy. Once a render finds the
 * user logged in, the page loads three analytics datasets for the chosen day range and turns them
 * into chart configs, then loads the list of removed voices. Auth change events re-render the
 * page, so a sign-in that finishes late still starts that first load, and Dispose releases the
 * subscription. A failed load sets a flag that shows an error strip with a retry button, and it
 * also logs, sends telemetry and shows a toast. A separate form asks for two clicks before it
 * calls the API to re-enqueue one story's audio, and it shows the outcome in a status paragraph.
 */
using System.Globalization;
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

/// <summary>Audio analytics: which stories have audio, and how audio engagement compares to reading.</summary>
[Route("/management/analytics/audio")]
public class Audio : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to every element built here so that Blazor's isolated CSS
    /// selectors match them; any new element needs it too, or the scoped styles won't apply.
    /// </summary>
    private const string CssScope = "b-b73kmxhvm0";

    [Inject] private ILogger<Audio> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private IToastService Toast { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    /// <summary>
    /// Read for IsLoggedIn and CurrentUser; its OnAuthChanged event is subscribed in OnInitialized
    /// and released in Dispose.
    /// </summary>
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Length in days of the window ending now, used only by the read-vs-listen query; the coverage
    /// queries take no range. The select offers 7, 30 and 90.
    /// </summary>
    private int _rangeDays = 30;
    /// <summary>
    /// Set by ReloadAsync when any chart request throws and cleared at the start of each reload; it
    /// alone decides whether the error strip is rendered.
    /// </summary>
    private bool _loadFailed;
    private bool _initialLoadDone;
    /// <summary>
    /// Starts empty, so renders before the load finishes show the empty message; a failed load
    /// resets it to empty as well.
    /// </summary>
    private IReadOnlyList<RemovedElevenLabsVoiceDto> _removedVoices = Array.Empty<RemovedElevenLabsVoiceDto>();

    // Admin re-generate (audio segmented pipeline)
    private int _regenStoryId;
    private bool _regenBusy;
    private bool _regenSuccess;
    private string? _regenResult;
    /// <summary>
    /// Set by the first click on the regenerate button so the second click performs the call;
    /// entering a different story id clears it.
    /// </summary>
    private bool _regenConfirmPending;

    /// <summary>
    /// Each chart starts with empty labels and series so the charts can render before data arrives.
    /// BuildCharts replaces these objects rather than changing them, so each chart receives a new
    /// Config reference.
    /// </summary>
    private AnalyticsChartConfig _readVsListenConfig = new(AnalyticsChartType.Donut, Array.Empty<string>(), new[]
    {
        new AnalyticsSeries("Minutes", Array.Empty<double>())
    }, Height: 300);
    private AnalyticsChartConfig _coverageConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[]
    {
        new AnalyticsSeries("Stories", Array.Empty<double>())
    }, Height: 300);
    private AnalyticsChartConfig _byCategoryConfig = new(AnalyticsChartType.Bar, Array.Empty<string>(), new[]
    {
        new AnalyticsSeries("With audio", Array.Empty<double>())
    }, Height: 360, Horizontal: true);

    /// <summary>
    /// Sequence numbers are fixed per source position, as Blazor's diffing expects. The page body
    /// goes to AuthGate as its ChildContent, and what appears on denial is left to that component.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Audio analytics — GarreLor")));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Catalogue.Manage");
        builder.AddComponentParameter(4, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-page os-page");
        builder.AddAttribute(2, "data-testid", "management-analytics-audio-page");
        builder.AddAttribute(3, CssScope);

        // Each helper gets its own region, which resets sequence numbering so the helpers can
        // number from 0 without clashing with this method.
        builder.OpenRegion(4);
        BuildHeader(builder);
        builder.CloseRegion();

        builder.OpenComponent<AnalyticsHubNav>(5);
        builder.CloseComponent();

        // The error strip appears only while _loadFailed is true, above the charts, which still
        // show their last or empty data.
        if (_loadFailed)
        {
            builder.OpenRegion(6);
            BuildErrorStrip(builder);
            builder.CloseRegion();
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "analytics-audio__grid");
        builder.AddAttribute(9, CssScope);
        // Sequences 10 to 12 each open a region inside AddChart, so the chart's own numbers 0 to 5
        // are reused safely.
        AddChart(builder, 10, "audio-read-vs-listen", "Analytics_Audio_ReadVsListen", _readVsListenConfig);
        AddChart(builder, 11, "audio-coverage", "Analytics_Audio_Coverage", _coverageConfig);
        AddChart(builder, 12, "audio-coverage-by-category", "Analytics_Audio_ByCategory", _byCategoryConfig);
        builder.CloseElement();

        builder.OpenRegion(13);
        BuildRemovedVoices(builder);
        builder.CloseRegion();

        builder.OpenRegion(14);
        BuildRegenerateSection(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "analytics-page__header");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "h1");
        builder.AddAttribute(4, "class", "analytics-page__title");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, L["Analytics_Audio_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "analytics-page__range");
        builder.AddAttribute(9, CssScope);
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, L["Analytics_Range_Label"].Value);

        builder.OpenElement(13, "select");
        builder.AddAttribute(14, "class", "os-input");
        // Two-way binding: the value is formatted for the select, and the binder parses the chosen
        // option back to an int before calling OnRangeChangedAsync. SetUpdatesAttributeName marks
        // "value" as changed by the browser.
        builder.AddAttribute(15, "value", BindConverter.FormatValue(_rangeDays));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, OnRangeChangedAsync, _rangeDays));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(17, CssScope);
        // Sequences 18 to 21 repeat on each pass of the loop, which Blazor permits for repeated
        // content. The resource key is built from the number, e.g. 30 gives "Analytics_Range_30".
        foreach (var days in new[] { 7, 30, 90 })
        {
            builder.OpenElement(18, "option");
            builder.AddAttribute(19, "value", days.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(20, CssScope);
            builder.AddContent(21, L[$"Analytics_Range_{days}"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildErrorStrip(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "analytics-page__error-strip");
        builder.AddAttribute(2, "aria-live", "polite");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "strong");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, L["Admin_LoadFailed_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, CssScope);
        builder.AddContent(9, L["Admin_LoadFailed_Body"].Value);
        builder.CloseElement();

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "os-btn os-btn-outline");
        builder.AddAttribute(12, "type", "button");
        // Retry reruns only the chart queries; the removed-voices list is not reloaded here.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        builder.AddAttribute(14, CssScope);
        builder.AddContent(15, L["Admin_RetryButton"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// titleKey is used twice, e.g. "Analytics_Audio_Coverage" gives the title and
    /// "Analytics_Audio_Coverage_Caption" gives the caption, and the caption test id is elementId
    /// plus "-caption".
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

    private void BuildRemovedVoices(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "removed-voices");
        builder.AddAttribute(2, "data-testid", "removed-elevenlabs-voices");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "removed-voices__title");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, L["RemovedVoices_Title"].Value);
        builder.CloseElement();

        // An empty list shows a message instead of the table, which also covers a failed voices
        // load, since that leaves the list empty.
        if (_removedVoices.Count == 0)
        {
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "removed-voices__empty");
            builder.AddAttribute(10, CssScope);
            builder.AddContent(11, L["RemovedVoices_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(12, "ul");
            builder.AddAttribute(13, "class", "removed-voices__list");
            builder.AddAttribute(14, CssScope);

            // The header row is the first li and reuses the column classes of the item rows so the
            // columns line up.
            builder.OpenElement(15, "li");
            builder.AddAttribute(16, "class", "removed-voices__head");
            builder.AddAttribute(17, CssScope);
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "removed-voices__col-id");
            builder.AddAttribute(20, CssScope);
            builder.AddContent(21, L["RemovedVoices_VoiceId"].Value);
            builder.CloseElement();
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "removed-voices__col-date");
            builder.AddAttribute(24, CssScope);
            builder.AddContent(25, L["RemovedVoices_RemovedAt"].Value);
            builder.CloseElement();
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "removed-voices__col-count");
            builder.AddAttribute(28, CssScope);
            builder.AddContent(29, L["RemovedVoices_AffectedHeader"].Value);
            builder.CloseElement();
            builder.CloseElement();

            foreach (var voice in _removedVoices)
            {
                builder.OpenElement(30, "li");
                builder.AddAttribute(31, "class", "removed-voices__item");
                builder.AddAttribute(32, CssScope);

                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "removed-voices__col-id");
                builder.AddAttribute(35, CssScope);
                builder.OpenElement(36, "code");
                builder.AddAttribute(37, CssScope);
                builder.AddContent(38, voice.VoiceId);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "removed-voices__col-date");
                builder.AddAttribute(41, CssScope);
                // Only the date part of the UTC timestamp is shown, with no conversion to local
                // time.
                builder.AddContent(42, voice.RemovedAtUtc.ToString("yyyy-MM-dd"));
                builder.CloseElement();

                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "removed-voices__col-count");
                builder.AddAttribute(45, CssScope);
                // The localizer receives the count as a format argument, so the resource string
                // places the number.
                builder.AddContent(46, L["RemovedVoices_AffectedCount", voice.AffectedStoryCount].Value);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildRegenerateSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "audio-regen");
        builder.AddAttribute(2, "data-testid", "admin-audio-regen");
        builder.AddAttribute(3, CssScope);
        // Markup content bypasses AddAttribute, so the scope attribute is written into each tag by
        // hand; this section's text is fixed English rather than localized.
        builder.AddMarkupContent(4, $"<h2 class=\"audio-regen__title\" {CssScope}>Regenerate with segments</h2>");
        builder.AddMarkupContent(5,
            $"<p class=\"audio-regen__desc\" {CssScope}>Re-runs the full segmented audio pipeline for a specific story. " +
            "This resets the existing audio row (tracks + segments) and re-enqueues it. " +
            $"<strong {CssScope}>TTS credits will be re-spent.</strong> " +
            "Only use this when converting an old non-segmented audio story to the new pipeline.</p>");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "audio-regen__form");
        builder.AddAttribute(8, CssScope);
        builder.AddMarkupContent(9, $"<label class=\"audio-regen__label\" for=\"regen-story-id\" {CssScope}>Story ID</label>");

        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "id", "regen-story-id");
        builder.AddAttribute(12, "type", "number");
        builder.AddAttribute(13, "min", "1");
        builder.AddAttribute(14, "class", "os-input audio-regen__input");
        builder.AddAttribute(15, "placeholder", "e.g. 8237");
        // Invariant culture is used both to format this value and, in the binder below, to parse
        // it, so both sides read the same digits.
        builder.AddAttribute(16, "value", BindConverter.FormatValue(_regenStoryId, CultureInfo.InvariantCulture));
        // Entering a different id while a confirmation is pending cancels it and clears the
        // prompt, so a second click cannot confirm an id the prompt did not name; re-entering the
        // same id keeps the pending state.
        builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => { if (_regenConfirmPending && value != _regenStoryId) { _regenConfirmPending = false; _regenResult = null; } _regenStoryId = value; }, _regenStoryId, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(18, CssScope);
        builder.CloseElement();

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "os-btn os-btn-danger audio-regen__btn");
        builder.AddAttribute(21, "type", "button");
        // Disabled while a call is running or while the id is not positive; the initial 0 keeps it
        // disabled until a story id is entered.
        builder.AddAttribute(22, "disabled", _regenBusy || !(_regenStoryId > 0));
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmRegenerateAsync));
        builder.AddAttribute(24, CssScope);
        builder.AddContent(25, _regenBusy ? "Regenerating…" : "Regenerate with segments");
        builder.CloseElement();

        builder.CloseElement();

        // The same paragraph shows the confirmation prompt, the success message and failures. Only
        // an enqueued result gets the ok class; the prompt sets _regenSuccess to false and so uses
        // the err class.
        if (_regenResult != null)
        {
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "audio-regen__result " + (_regenSuccess ? "audio-regen__result--ok" : "audio-regen__result--err"));
            builder.AddAttribute(28, "role", "status");
            builder.AddAttribute(29, "aria-live", "polite");
            builder.AddAttribute(30, CssScope);
            builder.AddContent(31, _regenResult);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Stores the new range and reloads at once; the chart data shown until the reload finishes
    /// belongs to the old range.
    /// </summary>
    private Task OnRangeChangedAsync(int days)
    {
        _rangeDays = days;
        return ReloadAsync();
    }

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's context whatever thread raises the event,
    /// and the returned task is discarded. The resulting render calls OnAfterRenderAsync, which
    /// starts the load if the user is now logged in.
    /// </summary>
    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing stops the auth service from calling back into this component after it has been
    /// disposed.
    /// </summary>
    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The initial load runs after the first render at which the user is logged in, not during
        // initialisation, and `_initialLoadDone` keeps it from running twice.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // The flag is set before the first await, so a re-render during the load does not
            // start a second one.
            _initialLoadDone = true;
            // ReloadAsync catches its own exceptions, so the removed-voices load still runs after
            // the charts fail.
            await ReloadAsync();
            await LoadRemovedVoicesAsync();
        }
    }

    /// <summary>
    /// Failures here are only logged as a warning and fall back to an empty list, with no error
    /// strip or toast.
    /// </summary>
    private async Task LoadRemovedVoicesAsync()
    {
        try
        {
            _removedVoices = await Api.GetRemovedElevenLabsVoicesAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Removed ElevenLabs voices load failed.");
            _removedVoices = Array.Empty<RemovedElevenLabsVoiceDto>();
        }
        finally
        {
            // Needed because this runs from OnAfterRenderAsync, which does not re-render the
            // component after its work completes.
            StateHasChanged();
        }
    }

    private async Task ReloadAsync()
    {
        // Captured before any await, so the log and telemetry report whether the user was signed
        // in when the load began.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Audio analytics load — fetching data signedIn={SignedIn} sub={Sub}",
            wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
        // Clearing the flag and rendering first hides the error strip while a retry is in flight.
        _loadFailed = false;
        StateHasChanged();

        try
        {
            // The window ends now in UTC and starts _rangeDays earlier; with 30 selected, from is
            // exactly 30 days before to.
            var to = DateTime.UtcNow;
            var from = to.AddDays(-_rangeDays);
            // The three requests run one after another; if any throws, the rest and BuildCharts
            // are skipped, so the previous chart configs stay in place.
            var readVsListen = await Api.GetAnalyticsReadVsListenAsync(from, to);
            var coverage = await Api.GetAnalyticsCoverageAsync();
            var byCategory = await Api.GetAnalyticsCoverageByCategoryAsync();
            BuildCharts(readVsListen, coverage, byCategory);
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            Logger.LogError(ex,
                "Audio analytics load — failed signedIn={SignedIn} sub={Sub}",
                wasLoggedInAtStart, AuthState.CurrentUser?.Sub);
            await Telemetry.CaptureExceptionAsync(ex, new Dictionary<string, object?>
            {
                ["page"] = "/management/analytics/audio",
                ["signedInAtStart"] = wasLoggedInAtStart,
                ["subAtStart"] = AuthState.CurrentUser?.Sub ?? "(none)"
            });
            // The tick count makes each failure's toast id distinct, so repeated failures get
            // their own ids.
            Toast.Show(new ToastNotification(
                Id: $"audio-analytics-load-failed-{DateTime.UtcNow.Ticks}",
                Title: L["Admin_LoadFailed_Title"],
                Body: L["Admin_LoadFailed_Body"],
                ActionUrl: null,
                Type: "error"));
        }
        finally
        {
            StateHasChanged();
        }
    }

    private void BuildCharts(AnalyticsReadVsListenDto? readVsListen, AnalyticsCoverageDto? coverage,
        IReadOnlyList<AnalyticsCategoryCoverageDto> byCategory)
    {
        // Milliseconds become minutes, e.g. 90000 ms gives 1.5; a null DTO gives 0 for both
        // slices.
        var readingMin = (readVsListen?.ReadingMs ?? 0) / 60000.0;
        var listeningMin = (readVsListen?.ListeningMs ?? 0) / 60000.0;
        _readVsListenConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Donut,
            new[] { L["Analytics_Audio_Reading"].Value, L["Analytics_Audio_Listening"].Value },
            new[] { new AnalyticsSeries("Minutes", new[] { readingMin, listeningMin }) },
            Height: 300);

        // Bar chart — with audio vs with cover vs total.
        _coverageConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            new[] { "With audio", "With cover", "Total" },
            new[] { new AnalyticsSeries("Stories", new[] { (double)(coverage?.WithAudio ?? 0), coverage?.WithCover ?? 0, coverage?.TotalStories ?? 0 }) },
            Height: 300);

        // Horizontal bar: per-category — one bar per category showing how many have audio.
        _byCategoryConfig = new AnalyticsChartConfig(
            AnalyticsChartType.Bar,
            byCategory.Select(c => c.CategoryName).ToList(),
            new[] { new AnalyticsSeries("With audio", byCategory.Select(c => (double)c.WithAudio).ToList()) },
            Height: 360,
            Horizontal: true);
    }

    /// <summary>
    /// The first valid click only sets _regenConfirmPending and shows a prompt; the next click with
    /// the same id clears the flag and calls the API. A non-positive id or a running call returns
    /// without changing anything.
    /// </summary>
    private async Task ConfirmRegenerateAsync()
    {
        if (_regenStoryId <= 0 || _regenBusy) return;
        if (!_regenConfirmPending)
        {
            _regenConfirmPending = true;
            _regenResult = $"Click again to confirm regenerating story {_regenStoryId} (re-spends TTS credits).";
            _regenSuccess = false;
            StateHasChanged();
            return;
        }
        // Clearing the prompt and rendering before the await shows "Regenerating…" on a disabled
        // button while the request runs.
        _regenConfirmPending = false;
        _regenBusy = true;
        _regenResult = null;
        StateHasChanged();
        try
        {
            var result = await Api.AdminRegenerateAudioAsync(_regenStoryId);
            // Only Enqueued counts as success. SharedWithAnotherVersion fills the story id into a
            // localized format string, and any other value shows the generic failure text.
            _regenSuccess = result == AdminRegenerateAudioResult.Enqueued;
            _regenResult = result switch
            {
                AdminRegenerateAudioResult.Enqueued =>
                    $"Story {_regenStoryId} re-enqueued for segmented audio generation.",
                AdminRegenerateAudioResult.SharedWithAnotherVersion =>
                    string.Format(
                        L["Analytics_Audio_Regen_SharedWithAnotherVersion"].Value,
                        _regenStoryId),
                _ => $"Failed — story {_regenStoryId} may not exist or has no audio row yet.",
            };
        }
        catch (Exception ex)
        {
            _regenSuccess = false;
            // The exception message is shown to the admin as is, and the full exception goes to
            // the log.
            _regenResult = "Error: " + ex.Message;
            Logger.LogError(ex, "Admin audio regenerate failed for story {StoryId}", _regenStoryId);
        }
        finally
        {
            // Clearing the busy flag in finally re-enables the button whether the call succeeded,
            // returned a failure or threw.
            _regenBusy = false;
            StateHasChanged();
        }
    }
}
