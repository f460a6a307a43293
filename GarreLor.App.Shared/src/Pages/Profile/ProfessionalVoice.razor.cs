/*
 * Blazor page component that runs a multi-step voice-cloning wizard against the API client, and
 * shows only a not-available message unless three feature flags are all on. After the first render
 * it creates a server-side draft. Audio samples are then added by file upload or native recording,
 * and each API response replaces the draft, which drives the progress bar and unlocks submission
 * once the total seconds reach the minimum. Submitting fetches a captcha image; a recorded
 * verification clip is then sent, and success moves the page to the confirm and training screens.
 * `_step` selects which render method draws the page, `_isBusy` and the error flags are shared by
 * every handler, and each handler ends by requesting a re-render. One cancellation token,
 * cancelled on dispose, aborts any API call still pending.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NavigationManager = Microsoft.AspNetCore.Components.NavigationManager;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Professional Voice Cloning wizard. Drives the record-or-upload sample flow.
/// Recording uses the native voice recorder via INativeVoiceRecorder.
/// Audio upload uses InputFile (Blazor standard file picker) for broad device compatibility.
/// </summary>
[Route("/profile/professional-voice")]
public class ProfessionalVoice : ComponentBase, IDisposable
{
    /// <summary>
    /// The recorder is also an event source: `OnInitialized` subscribes to its `LevelChanged` event
    /// and `Dispose` unsubscribes under the same `_available` condition, so the two stay paired.
    /// </summary>
    [Inject] private INativeVoiceRecorder Recorder { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IStringLocalizer<ProfessionalVoiceResource> L { get; set; } = default!;
    [Inject] private ILogger<ProfessionalVoice> Logger { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Computed once in `OnInitialized` from the feature flags. When false, `BuildRenderTree` shows
    /// only the not-available message, and no draft is ever created.
    /// </summary>
    private bool _available;
    /// <summary>
    /// Starts true so the spinner shows until `OnAfterRenderAsync` finishes the draft request,
    /// whether that request succeeds or not.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// The current wizard screen. Handlers move it forward or back, and `BuildRenderTree` picks the
    /// matching render method from it.
    /// </summary>
    private Step _step = Step.Samples;

    /// <summary>
    /// The server's view of the voice being built. It stays null if creation on load failed, and
    /// every handler that needs it returns early in that case. Each API response that carries a
    /// draft replaces it wholesale.
    /// </summary>
    private PvcDraftDto? _draft;

    // Busy flag — disables controls while an async operation is in flight.
    private bool _isBusy;

    // Recording state.
    private bool _isRecording;
    /// <summary>
    /// The latest level report from the recorder. It is cleared on every start and stop so a
    /// reading from an earlier take is never shown.
    /// </summary>
    private RecorderLevel? _lastLevel;

    // Error states.
    private bool _showError;
    private bool _showUploadError;
    /// <summary>
    /// Set only when the verification result reports insufficient credits. It shows the wallet link
    /// in the verify step and is cleared before each verification attempt.
    /// </summary>
    private bool _showInsufficientCredits;

    // Rejection result from the last uploaded sample, surfaced to the user.
    private PvcAddSampleResultDto? _lastAddResult;

    // Captcha data URL (image/png base64).
    private string? _captchaDataUrl;

    // Verification recording.
    private byte[]? _verifyRecording;
    /// <summary>
    /// Always assigned together with `_verifyRecording`, and verification cannot be submitted
    /// without a recording, so the value actually sent comes from the recorder rather than this
    /// default.
    /// </summary>
    private string _verifyContentType = "audio/webm";

    // PVC costs 5,000 credits; the confirm step shows the price before they commit.
    private const int PvcCreditCost = 5000;

    /// <summary>
    /// Passed to every API call. `Dispose` cancels it, so calls still running end with an
    /// `OperationCanceledException` that each handler swallows.
    /// </summary>
    private readonly CancellationTokenSource _disposalCts = new();

    /// <summary>
    /// Normal order is Samples, then Preparing, then Verify, then Confirm, then Training. A failed
    /// submit or a missing captcha sends Preparing back to Samples.
    /// </summary>
    private enum Step
    {
        Samples = 0,
        Preparing = 1,
        Verify = 2,
        Confirm = 3,
        Training = 4,
    }

    // -----------------------------------------------------------------------
    // Derived sample metrics (bound to the progress indicator)
    // -----------------------------------------------------------------------

    private double TotalMinutes => (_draft?.TotalSeconds ?? 0) / 60;
    /// <summary>
    /// Falls back to fixed defaults when no draft exists: 1800 / 60 gives 30 minutes here, and 3600
    /// / 60 gives 60 minutes on the next line.
    /// </summary>
    private double MinMinutes => (_draft?.MinSeconds ?? 1800) / 60;
    private double RecommendedMinutes => (_draft?.RecommendedSeconds ?? 3600) / 60;

    /// <summary>
    /// The pattern requires a positive `MinSeconds`, so a zero minimum yields 0 instead of dividing
    /// by zero. The result is not capped here; for example, 3600 seconds against a 1800 minimum
    /// gives 200, and the bar width clamps it later.
    /// </summary>
    private double ProgressPercent =>
        _draft is { MinSeconds: > 0 } d ? d.TotalSeconds / d.MinSeconds * 100 : 0;

    /// <summary>
    /// False while the draft is null, so the submit button stays disabled when loading failed.
    /// </summary>
    private bool CanSubmit => _draft is not null && _draft.TotalSeconds >= _draft.MinSeconds;

    // -----------------------------------------------------------------------
    // Rendering
    // -----------------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the document title from the localized page title. The numbers passed to the builder
        // are fixed sequence positions that Blazor uses to match elements between renders.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["PageTitle"].Value)));
        builder.CloseComponent();

        // Outer page wrapper, closed by the second `CloseElement` at the end of the method.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pvc-page");
        builder.AddAttribute(5, "data-testid", "pvc-page");

        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", L["PageTitle"].Value);
        // The breadcrumb is a render fragment holding a back link to the narration-voice page,
        // with its own sequence numbers 9–14.
        builder.AddComponentParameter(8, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(9, "a");
            crumb.AddAttribute(10, "class", "page-hero__back");
            crumb.AddAttribute(11, "href", "/profile/narration-voice");
            crumb.AddAttribute(12, "data-testid", "pvc-back");
            crumb.AddMarkupContent(13, "← ");
            crumb.AddContent(14, L["BackToVoices"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "os-page__content");

        // The order of the checks matters: availability is tested before loading, so a disabled
        // feature never shows the spinner, and only a loaded page reaches the step screens.
        if (!_available)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "pvc-page__not-available");
            builder.AddAttribute(19, "data-testid", "pvc-not-available");
            builder.OpenElement(20, "p");
            builder.AddContent(21, L["NotAvailableMessage"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_isLoading)
        {
            // Raw markup for a spinner, marked busy for assistive technology, shown while the
            // draft request is in flight.
            builder.AddMarkupContent(22, "<div aria-busy=\"true\"><span class=\"btn-spinner\" aria-hidden=\"true\"></span></div>");
        }
        else if (_step == Step.Samples)
        {
            RenderSamplesStep(builder);
        }
        else if (_step == Step.Preparing)
        {
            RenderPreparingStep(builder);
        }
        else if (_step == Step.Verify)
        {
            RenderVerifyStep(builder);
        }
        else if (_step == Step.Confirm)
        {
            RenderConfirmStep(builder);
        }
        else if (_step == Step.Training)
        {
            RenderTrainingStep(builder);
        }

        // Closes the content div, and the next line closes the page div opened earlier.
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSamplesStep(RenderTreeBuilder builder)
    {
        // Each step render method uses its own block of sequence numbers (100s, 300s, 400s, 500s,
        // 600s), so the diff never confuses elements from different steps.
        builder.OpenElement(100, "section");
        builder.AddAttribute(101, "class", "pvc-page__step os-page__section");

        builder.OpenElement(102, "h2");
        builder.AddContent(103, L["Step_Samples_Heading"].Value);
        builder.CloseElement();

        builder.OpenElement(104, "p");
        // The format receives the minute values as doubles and renders them with the current
        // culture's number formatting.
        builder.AddContent(105, string.Format(L["Step_Samples_Instructions"].Value, MinMinutes, RecommendedMinutes));
        builder.CloseElement();

        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "pvc-page__progress");
        builder.AddAttribute(108, "data-testid", "pvc-progress");
        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "pvc-page__progress-bar");
        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "pvc-page__progress-fill");
        // Width is capped at 100 and written with the invariant culture, so the CSS gets a dot as
        // the decimal separator (for example "37.5%") even under a culture that would write
        // "37,5".
        builder.AddAttribute(113, "style", "width: " + Math.Min(ProgressPercent, 100d).ToString(CultureInfo.InvariantCulture) + "%");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(114, "span");
        builder.AddAttribute(115, "class", "pvc-page__progress-label");
        // The progress label is filled with three values in order: total, minimum and recommended
        // minutes.
        builder.AddContent(116, string.Format(L["Step_Samples_Progress"].Value, TotalMinutes, MinMinutes, RecommendedMinutes));
        builder.CloseElement();
        builder.CloseElement();

        // With a null draft, `_draft?.Samples.Count` is null, and comparing null to 0 is false, so
        // the list is skipped rather than throwing.
        if (_draft?.Samples.Count > 0)
        {
            builder.OpenElement(117, "ul");
            builder.AddAttribute(118, "class", "pvc-page__sample-list");
            // Sequence numbers are reused for every loop item, which Blazor accepts because all
            // items share the same structure.
            foreach (var sample in _draft.Samples)
            {
                builder.OpenElement(119, "li");
                builder.AddAttribute(120, "class", "pvc-page__sample-item");
                builder.OpenElement(121, "span");
                // The custom format needs the escaped colon. For example, a 75-second sample
                // displays as "1:15".
                builder.AddContent(122, TimeSpan.FromSeconds(sample.DurationSeconds).ToString("m\\:ss"));
                builder.CloseElement();
                builder.OpenElement(123, "button");
                builder.AddAttribute(124, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(125, "type", "button");
                // `foreach` gives each iteration its own `sample` variable, so each button's
                // lambda removes its own sample id.
                builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleRemoveSampleAsync(sample.Id)));
                builder.AddAttribute(127, "disabled", _isBusy);
                builder.AddContent(128, L["Sample_RemoveButton"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Shown only when the last add result exists and was not accepted. Each reason string from
        // the result becomes one list item.
        if (_lastAddResult is { Accepted: false } rejected)
        {
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "pvc-page__rejection");
            builder.OpenElement(131, "h3");
            builder.AddContent(132, L["Sample_Rejected_Heading"].Value);
            builder.CloseElement();
            builder.OpenElement(133, "p");
            builder.AddContent(134, L["Sample_Rejected_Body"].Value);
            builder.CloseElement();
            builder.OpenElement(135, "ul");
            foreach (var reason in rejected.Reasons)
            {
                builder.OpenElement(136, "li");
                builder.AddContent(137, reason);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(138, "div");
        builder.AddAttribute(139, "class", "pvc-page__upload-area");
        builder.OpenElement(140, "p");
        builder.AddContent(141, L["Sample_UploadHint"].Value);
        builder.CloseElement();
        builder.OpenElement(142, "label");
        builder.AddAttribute(143, "class", "os-btn os-btn-ghost");
        builder.AddContent(144, L["Sample_UploadButton"].Value);
        // The file input sits inside the label, so clicking the label text opens the picker.
        // Choosing a file raises `OnChange`, which runs `OnUploadSampleAsync`.
        builder.OpenComponent<InputFile>(145);
        builder.AddComponentParameter(146, "accept", "audio/*");
        builder.AddComponentParameter(147, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnUploadSampleAsync));
        builder.AddComponentParameter(148, "class", "pvc-page__upload-input");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "pvc-page__controls");
        // The same slot toggles between record and stop, driven by `_isRecording`, which the start
        // and stop handlers flip.
        if (!_isRecording)
        {
            builder.OpenElement(151, "button");
            builder.AddAttribute(152, "class", "os-btn os-btn-primary");
            builder.AddAttribute(153, "type", "button");
            builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStartRecordSampleAsync));
            builder.AddContent(155, L["Sample_RecordButton"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(156, "button");
            builder.AddAttribute(157, "class", "os-btn os-btn-danger");
            builder.AddAttribute(158, "type", "button");
            builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStopRecordSampleAsync));
            builder.AddContent(160, L["Sample_StopButton"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The noise-floor hint appears only while recording, once a level report has arrived, and
        // only when the value is finite; infinite readings are not formatted.
        if (_isRecording && _lastLevel is { } level && !double.IsInfinity(level.NoiseFloorDbfs))
        {
            builder.OpenElement(161, "p");
            builder.AddAttribute(162, "class", "pvc-page__hint");
            builder.AddAttribute(163, "aria-live", "polite");
            builder.AddAttribute(164, "data-testid", "pvc-noise-floor");
            builder.AddContent(165, string.Format(L["LevelNoiseFloor"].Value, level.NoiseFloorDbfs));
            builder.CloseElement();
        }

        // `_showError` is shared by removal, sample-add, recorder-stop and submit failures, so one
        // generic message covers them all.
        if (_showError)
        {
            builder.OpenElement(166, "p");
            builder.AddAttribute(167, "class", "pvc-page__error");
            builder.AddAttribute(168, "role", "alert");
            builder.AddContent(169, L["SubmitError"].Value);
            builder.CloseElement();
        }

        // Also set when a recording stops with no audio, so this message covers empty takes as
        // well as unreadable files.
        if (_showUploadError)
        {
            builder.OpenElement(170, "p");
            builder.AddAttribute(171, "class", "pvc-page__error");
            builder.AddAttribute(172, "role", "alert");
            builder.AddContent(173, L["UploadError"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(174, "div");
        builder.AddAttribute(175, "class", "pvc-page__submit-area");
        // The hint names the minimum minutes needed, and it disappears as soon as `CanSubmit`
        // turns true.
        if (!CanSubmit)
        {
            builder.OpenElement(176, "p");
            builder.AddAttribute(177, "class", "pvc-page__hint");
            builder.AddContent(178, string.Format(L["Step_Submit_MinNotMet"].Value, MinMinutes));
            builder.CloseElement();
        }
        builder.OpenElement(179, "button");
        builder.AddAttribute(180, "class", "os-btn os-btn-primary");
        builder.AddAttribute(181, "type", "button");
        builder.AddAttribute(182, "data-testid", "pvc-submit");
        // Disabled both below the minimum and while any operation is running, so a second submit
        // cannot start mid-request.
        builder.AddAttribute(183, "disabled", !CanSubmit || _isBusy);
        builder.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmitAsync));
        builder.AddContent(185, L["Step_Submit_Button"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderPreparingStep(RenderTreeBuilder builder)
    {
        // Only reached during `HandleSubmitAsync`; it shows a spinner and a status message
        // announced politely to screen readers.
        builder.OpenElement(300, "section");
        builder.AddAttribute(301, "class", "pvc-page__step os-page__section");
        builder.OpenElement(302, "p");
        builder.AddAttribute(303, "class", "pvc-page__status");
        builder.AddAttribute(304, "aria-live", "polite");
        builder.AddMarkupContent(305, "<span class=\"btn-spinner\" aria-hidden=\"true\"></span>");
        builder.AddContent(306, L["Step_Preparing_Message"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderVerifyStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(400, "section");
        builder.AddAttribute(401, "class", "pvc-page__step os-page__section");

        builder.OpenElement(402, "h2");
        builder.AddContent(403, L["Step_Verify_Heading"].Value);
        builder.CloseElement();

        builder.OpenElement(404, "p");
        builder.AddContent(405, L["Step_Verify_Instructions"].Value);
        builder.CloseElement();

        // The image appears only after `HandleSubmitAsync` has built a data URL from the captcha
        // bytes.
        if (_captchaDataUrl is not null)
        {
            builder.OpenElement(406, "img");
            builder.AddAttribute(407, "class", "pvc-page__captcha");
            builder.AddAttribute(408, "src", _captchaDataUrl);
            builder.AddAttribute(409, "alt", L["Step_Verify_CaptchaAlt"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(410, "div");
        builder.AddAttribute(411, "class", "pvc-page__controls");
        // Same start/stop toggle as the sample step, but wired to the verify handlers, which store
        // the take rather than uploading it.
        if (!_isRecording)
        {
            builder.OpenElement(412, "button");
            builder.AddAttribute(413, "class", "os-btn os-btn-primary");
            builder.AddAttribute(414, "type", "button");
            builder.AddAttribute(415, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStartRecordVerifyAsync));
            builder.AddContent(416, L["Step_Verify_RecordButton"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(417, "button");
            builder.AddAttribute(418, "class", "os-btn os-btn-danger");
            builder.AddAttribute(419, "type", "button");
            builder.AddAttribute(420, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStopRecordVerifyAsync));
            builder.AddContent(421, L["Step_Verify_StopButton"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Same finite noise-floor readout as in the samples step, with its own sequence numbers.
        if (_isRecording && _lastLevel is { } level && !double.IsInfinity(level.NoiseFloorDbfs))
        {
            builder.OpenElement(422, "p");
            builder.AddAttribute(423, "class", "pvc-page__hint");
            builder.AddAttribute(424, "aria-live", "polite");
            builder.AddAttribute(425, "data-testid", "pvc-noise-floor");
            builder.AddContent(426, string.Format(L["LevelNoiseFloor"].Value, level.NoiseFloorDbfs));
            builder.CloseElement();
        }

        // The submit button appears only after a non-empty verification take has been recorded.
        // Re-recording replaces that take.
        if (_verifyRecording is not null)
        {
            builder.OpenElement(427, "button");
            builder.AddAttribute(428, "class", "os-btn os-btn-primary");
            builder.AddAttribute(429, "type", "button");
            builder.AddAttribute(430, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmitVerifyAsync));
            builder.AddAttribute(431, "disabled", _isBusy);
            builder.AddContent(432, L["Step_Verify_SubmitButton"].Value);
            builder.CloseElement();
        }

        // Shown when the server reports insufficient credits; it offers a link to the wallet page
        // next to the error.
        if (_showInsufficientCredits)
        {
            builder.OpenElement(433, "div");
            builder.AddAttribute(434, "class", "pvc-page__credits-gate");
            builder.OpenElement(435, "p");
            builder.AddAttribute(436, "class", "pvc-page__error");
            builder.AddAttribute(437, "role", "alert");
            builder.AddContent(438, L["Step_Verify_InsufficientCredits"].Value);
            builder.CloseElement();
            builder.OpenElement(439, "a");
            builder.AddAttribute(440, "class", "os-btn os-btn-primary");
            builder.AddAttribute(441, "href", "/wallet");
            builder.AddContent(442, L["Step_Verify_WalletLink"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_showError)
        {
            builder.OpenElement(443, "p");
            builder.AddAttribute(444, "class", "pvc-page__error");
            builder.AddAttribute(445, "role", "alert");
            builder.AddContent(446, L["SubmitError"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderConfirmStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(500, "section");
        builder.AddAttribute(501, "class", "pvc-page__step os-page__section");

        builder.OpenElement(502, "h2");
        builder.AddContent(503, L["Step_Confirm_Heading"].Value);
        builder.CloseElement();

        builder.OpenElement(504, "p");
        builder.AddAttribute(505, "class", "pvc-page__price");
        builder.AddAttribute(506, "data-testid", "pvc-price");
        // The price shown comes from the `PvcCreditCost` constant, not from any server response.
        builder.AddContent(507, string.Format(L["Step_Confirm_Price"].Value, PvcCreditCost));
        builder.CloseElement();

        builder.OpenElement(508, "button");
        builder.AddAttribute(509, "class", "os-btn os-btn-primary");
        builder.AddAttribute(510, "type", "button");
        // This button is the only way from Confirm to Training, and it is disabled while busy.
        builder.AddAttribute(511, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleConfirmAsync));
        builder.AddAttribute(512, "disabled", _isBusy);
        builder.AddContent(513, L["Step_Confirm_Button"].Value);
        builder.CloseElement();

        if (_showError)
        {
            builder.OpenElement(514, "p");
            builder.AddAttribute(515, "class", "pvc-page__error");
            builder.AddAttribute(516, "role", "alert");
            builder.AddContent(517, L["SubmitError"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderTrainingStep(RenderTreeBuilder builder)
    {
        // Final screen. It has no controls, so the wizard ends here until the user navigates away.
        builder.OpenElement(600, "section");
        builder.AddAttribute(601, "class", "pvc-page__step os-page__section");
        builder.OpenElement(602, "h2");
        builder.AddContent(603, L["Step_Training_Heading"].Value);
        builder.CloseElement();
        builder.OpenElement(604, "p");
        builder.AddContent(605, L["Step_Training_Body"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    // -----------------------------------------------------------------------
    // Lifecycle
    // -----------------------------------------------------------------------

    protected override void OnInitialized()
    {
        // All three flags must be on; any one off makes the page unavailable.
        _available = Flags.VoiceCloningEnabled
                     && Flags.VoiceCloningPvcEnabled
                     && Flags.CreditsEnabled;

        // Returning early skips the event subscription, which is why `Dispose` checks `_available`
        // before unsubscribing.
        if (!_available) { _isLoading = false; return; }

        Recorder.LevelChanged += HandleLevelChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only once, after the first render, so the loading spinner is already on screen
        // while the draft is requested.
        if (!firstRender || !_available) return;

        try
        {
            _ = AuthState.IsLoggedIn;
            // A failed request leaves `_draft` null. The page then renders the samples step with
            // default minutes and no way to submit.
            _draft = await Api.CreatePvcDraftAsync(_disposalCts.Token);
        }
        catch (OperationCanceledException) { /* navigated away */ }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "ProfessionalVoice: CreatePvcDraftAsync failed on load.");
        }
        finally
        {
            // Runs on success, cancellation and failure alike, so the spinner never stays on
            // screen. The re-render goes through `InvokeAsync` to run on the renderer's context.
            _isLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    // -----------------------------------------------------------------------
    // Step 1 — Sample collection (upload OR record)
    // -----------------------------------------------------------------------

    private async Task HandleRemoveSampleAsync(int sampleId)
    {
        if (_draft is null) return;
        _ = AuthState.IsLoggedIn;
        _isBusy = true;
        // Renders immediately so the remove and submit buttons show as disabled before the request
        // goes out.
        StateHasChanged();
        try
        {
            var updated = await Api.RemovePvcSampleAsync(_draft.VoiceId, sampleId, _disposalCts.Token);
            // A null response keeps the current draft unchanged instead of clearing the list.
            if (updated is not null) _draft = updated;
        }
        catch (OperationCanceledException) { /* navigated away */ }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "ProfessionalVoice: RemovePvcSampleAsync failed for sampleId={SampleId}.", sampleId);
            _showError = true;
        }
        finally
        {
            _isBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnUploadSampleAsync(InputFileChangeEventArgs e)
    {
        // Clears the previous upload error first, so a successful retry removes the message.
        _showUploadError = false;

        var file = e.File;
        if (file is null) return;

        byte[] audio;
        try
        {
            // Max allowed upload buffer: 200 MB (2 hr WAV at 16-kHz mono PCM-16 ≈ 230 MB raw,
            // but 200 MB cap is safe for all supported formats and avoids OOM on low-RAM devices).
            const long maxFileSize = 200L * 1024 * 1024;
            using var ms = new System.IO.MemoryStream();
            // `OpenReadStream` throws when the file exceeds the limit. That exception, like any
            // read error, is caught below and shown as an upload error.
            await using var stream = file.OpenReadStream(maxFileSize);
            await stream.CopyToAsync(ms);
            audio = ms.ToArray();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ProfessionalVoice: failed to read uploaded file '{Name}'.", file.Name);
            _showUploadError = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // A zero-byte file is rejected locally and never sent to the API.
        if (audio.Length == 0)
        {
            _showUploadError = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Falls back to a generic binary type when the browser supplies no MIME type, for example
        // for an unrecognized extension.
        var contentType = string.IsNullOrWhiteSpace(file.ContentType)
            ? "application/octet-stream"
            : file.ContentType;

        await AddPvcSampleInternalAsync(audio, contentType);
    }

    private async Task HandleStartRecordSampleAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Clears any old level so the noise-floor hint waits for a fresh reading from this take.
        _lastLevel = null;

        // Recording state is exactly the permission result. If permission is denied, the record
        // button stays and nothing starts.
        _isRecording = await Recorder.RequestPermissionAsync();
        if (_isRecording)
        {
            try
            {
                await Recorder.StartAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "ProfessionalVoice: Recorder.StartAsync (sample) failed.");
                // A start failure reverts the toggle so the record button returns.
                _isRecording = false;
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleStopRecordSampleAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Flips the toggle before stopping, so the record button comes back even if stopping
        // fails.
        _isRecording = false;
        _lastLevel = null;

        RecordedSample sample;
        try
        {
            sample = await Recorder.StopAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ProfessionalVoice: Recorder.StopAsync (sample) failed.");
            _showError = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // An empty take reuses the upload error message and is not sent.
        if (sample.Audio.Length == 0)
        {
            _showUploadError = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        await AddPvcSampleInternalAsync(sample.Audio, sample.ContentType);
    }

    /// <summary>Shared implementation for both upload and record paths.</summary>
    private async Task AddPvcSampleInternalAsync(byte[] audio, string contentType)
    {
        // Both upload and recording funnel through here. Without a draft there is no voice id, so
        // the audio is dropped silently.
        if (_draft is null) return;
        _ = AuthState.IsLoggedIn;

        _isBusy = true;
        // Clears the previous rejection and error before the call, so only the outcome of this
        // sample is displayed.
        _lastAddResult = null;
        _showError = false;
        await InvokeAsync(StateHasChanged);

        try
        {
            var result = await Api.AddPvcSampleAsync(
                _draft.VoiceId, audio, contentType, _disposalCts.Token);

            // Keep the result so rejection reasons can be shown to the user.
            _lastAddResult = result;
            // A null result also leaves `_lastAddResult` null, so no rejection block appears and
            // the draft stays as it was.
            if (result?.Draft is not null)
                _draft = result.Draft;
        }
        catch (OperationCanceledException) { /* navigated away */ }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "ProfessionalVoice: AddPvcSampleAsync failed.");
            _showError = true;
        }
        finally
        {
            _isBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task HandleSubmitAsync()
    {
        if (_draft is null) return;
        _ = AuthState.IsLoggedIn;
        _isBusy = true;
        _showError = false;

        // Step 2: Preparing — spinner while the submit runs.
        _step = Step.Preparing;
        // Renders the Preparing spinner before the submit request starts.
        await InvokeAsync(StateHasChanged);

        try
        {
            var submitResult = await Api.SubmitPvcAsync(_draft.VoiceId, _disposalCts.Token);
            // Only an explicit `Ok == true` counts as success; a null result takes the failure
            // branch.
            if (submitResult?.Ok == true)
            {
                // Load the captcha for step 3 verification.
                _ = AuthState.IsLoggedIn;
                var captchaBytes = await Api.GetPvcCaptchaAsync(_draft.VoiceId, _disposalCts.Token);
                if (captchaBytes is not null)
                {
                    // Builds an inline PNG data URL from the raw bytes so the img tag can show the
                    // captcha without a separate request.
                    _captchaDataUrl = "data:image/png;base64," + Convert.ToBase64String(captchaBytes);
                    _step = Step.Verify;
                }
                else
                {
                    Logger.LogWarning("ProfessionalVoice: GetPvcCaptchaAsync returned null after submit.");
                    _showError = true;
                    // Without a captcha, verification is impossible, so the wizard returns to the
                    // samples step showing the generic error.
                    _step = Step.Samples;
                }
            }
            else
            {
                Logger.LogWarning("ProfessionalVoice: SubmitPvcAsync returned ok=false error={Error}.", submitResult?.Error);
                _showError = true;
                _step = Step.Samples;
            }
        }
        catch (OperationCanceledException) { /* navigated away */ }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ProfessionalVoice: HandleSubmitAsync threw.");
            _showError = true;
            _step = Step.Samples;
        }
        finally
        {
            // Clearing busy in `finally` re-enables controls on every outcome, including the early
            // failure branches.
            _isBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    // -----------------------------------------------------------------------
    // Step 3 — Verify (record the captcha phrase)
    // -----------------------------------------------------------------------

    private async Task HandleStartRecordVerifyAsync()
    {
        _ = AuthState.IsLoggedIn;
        _lastLevel = null;

        // Same permission-then-start sequence as sample recording, but the audio is held for
        // verification.
        _isRecording = await Recorder.RequestPermissionAsync();
        if (_isRecording)
        {
            try
            {
                await Recorder.StartAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "ProfessionalVoice: Recorder.StartAsync (verify) failed.");
                _isRecording = false;
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleStopRecordVerifyAsync()
    {
        _ = AuthState.IsLoggedIn;
        _isRecording = false;
        _lastLevel = null;

        RecordedSample sample;
        try
        {
            sample = await Recorder.StopAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ProfessionalVoice: Recorder.StopAsync (verify) failed.");
            _showError = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // An empty take is ignored, so any earlier verification recording and its content type
        // remain available to submit.
        if (sample.Audio.Length > 0)
        {
            _verifyRecording = sample.Audio;
            _verifyContentType = sample.ContentType;
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleSubmitVerifyAsync()
    {
        // Both a draft and a stored verification take are required; the button is only rendered
        // once the take exists.
        if (_draft is null || _verifyRecording is null) return;
        _ = AuthState.IsLoggedIn;

        _isBusy = true;
        _showError = false;
        // Clears all three outcome flags so stale messages vanish while the new attempt runs.
        _showInsufficientCredits = false;
        await InvokeAsync(StateHasChanged);

        try
        {
            var result = await Api.SubmitPvcVerificationAsync(
                _draft.VoiceId, _verifyRecording, _verifyContentType, _disposalCts.Token);

            if (result is null)
            {
                _showError = true;
                // These early returns still pass through `finally`, which clears busy and
                // re-renders.
                return;
            }

            // Insufficient credits is checked before `Verified`, so that flag wins even if the
            // result also reports verification.
            if (result.InsufficientCredits)
            {
                _showInsufficientCredits = true;
                return;
            }

            if (result.Verified)
            {
                _step = Step.Confirm;
            }
            else
            {
                Logger.LogWarning("ProfessionalVoice: SubmitPvcVerificationAsync — not verified, error={Error}.", result.Error);
                // A failed verification stays on the Verify step, so the user can record a new
                // take and retry.
                _showError = true;
            }
        }
        catch (OperationCanceledException) { /* navigated away */ }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ProfessionalVoice: HandleSubmitVerifyAsync threw.");
            _showError = true;
        }
        finally
        {
            _isBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    // -----------------------------------------------------------------------
    // Step 4 — Confirm (PVC costs credits — always confirm before committing)
    // -----------------------------------------------------------------------

    private async Task HandleConfirmAsync()
    {
        // Show training state.
        _step = Step.Training;
        // Only changes the step and re-renders; nothing here awaits anything except that render
        // dispatch.
        await InvokeAsync(StateHasChanged);
    }

    // -----------------------------------------------------------------------
    // Level handling
    // -----------------------------------------------------------------------

    private void HandleLevelChanged(RecorderLevel level)
    {
        // The event may be raised off the renderer's context, so the re-render is routed through
        // `InvokeAsync` and deliberately not awaited inside the event handler.
        _lastLevel = level;
        _ = InvokeAsync(StateHasChanged);
    }

    // -----------------------------------------------------------------------
    // Dispose
    // -----------------------------------------------------------------------

    public void Dispose()
    {
        // Unsubscribes only when `OnInitialized` subscribed, which matches its early return when
        // the page is unavailable.
        if (_available)
            Recorder.LevelChanged -= HandleLevelChanged;
        // Cancelling first ends pending API calls through the swallowed
        // `OperationCanceledException`; the token source is then disposed.
        _disposalCts.Cancel();
        _disposalCts.Dispose();
    }
}
