/*
 * Builds the page's markup directly in BuildRenderTree from private state fields, so each user
 * action works by changing those fields and asking for a re-render. OnInitialized decides once
 * whether the page can be used. OnAfterRenderAsync then loads voices, consent, economy and sharing
 * data together on the first render. Both the microphone path and the file-upload path end in
 * SubmitSampleAsync, which starts a background poll that follows the newest voice until it is
 * Ready or Failed. Confirmation dialogs are opened through JavaScript only after the render that
 * creates them, and one shared token cancels the server calls that carry it when the component is
 * disposed.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Help;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// The Narration Voice page. Shows a list of all persisted voices with actions
/// (rename, set-default, delete, add new). On first load per session, checks the consent
/// version and gates the recording UI behind a consent accept step when needed.
/// Gated on <see cref="IFeatureFlags.VoiceCloningEnabled"/>, the IVC sub-flag,
/// premium subscription, and writer role — everyone else sees a not-available message.
/// Recording flow:
///   idle → [Start] → requesting permission → recording → [Stop] → submitting
///   → accepted (show voice card in Processing, poll for status changes)
///   → rejected (show reasons + "Try again") → idle
///   → error (permission denied / device contention / network failure) → idle.
/// <para>
/// Status polling: after a voice is submitted, a background loop polls
/// <see cref="IGarreLorApiClient.GetAuthorVoicesAsync"/> every 4 seconds until the
/// voice reaches <c>Ready</c> or <c>Failed</c>, updating the list on each poll.
/// </para>
/// </summary>
[Route("/profile/narration-voice")]
public class NarrationVoice : ComponentBase, IDisposable
{
    /// <summary>
    /// The framework sets these injected properties after construction and before OnInitialized.
    /// The default! initialisers only silence null warnings, so none of these services can be used
    /// from a constructor.
    /// </summary>
    [Inject] private INativeVoiceRecorder Recorder { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IStringLocalizer<NarrationVoiceResource> L { get; set; } = default!;
    [Inject] private ILogger<NarrationVoice> Logger { get; set; } = default!;
    [Inject] private IClientTelemetry Telemetry { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>Scoped-CSS attribute that ties the markup to the page stylesheet.</summary>
    private const string CssScope = "b-flb54z2rqb";

    /// <summary>
    /// Resource key for the localised unavailable message; set during
    /// <see cref="OnInitialized"/> when the gate fails.
    /// </summary>
    private string _unavailableMessageKey = "NotAvailableMessage";

    /// <summary>
    /// Computed once in OnInitialized from the two voice-cloning flags, the premium check and the
    /// writer role. No other code assigns it, so a page that starts unavailable stays unavailable
    /// until the component is created again.
    /// </summary>
    private bool _available;

    /// <summary>Whether the initial status+voices load is in flight.</summary>
    private bool _isLoadingStatus = true;

    /// <summary>Whether we have already initiated the initial load this render lifecycle.</summary>
    private bool _statusLoaded;

    // ---- Multi-voice state ----

    /// <summary>All persisted voices for the current user, loaded on first render.</summary>
    private IReadOnlyList<AuthorVoiceDto> _voices = [];

    // ---- Consent state ----

    /// <summary>Consent text version the user accepts on this page.</summary>
    private const int ConsentTextVersion = 2;

    /// <summary>Whether the user has accepted the current consent version.</summary>
    private bool _consentAccepted;

    // ---- Rename state ----

    /// <summary>ID of the voice currently being renamed, or null when no rename form is open.</summary>
    private int? _renamingVoiceId;

    /// <summary>The name being typed in the open rename form.</summary>
    private string _renameValue = string.Empty;

    // ---- Delete state ----

    /// <summary>ID of the voice awaiting delete confirmation; null when no confirm dialog is open.</summary>
    private int? _deleteConfirmVoiceId;

    /// <summary>Reference to the delete confirmation dialog.</summary>
    private ElementReference _deleteDialog;

    // ---- Add-voice Budget Flow state ----

    /// <summary>
    /// Whether the user is currently composing a new voice (was "recording" in v1,
    /// broadened to cover both record and upload).
    /// </summary>
    private bool _addingVoice;

    /// <summary>The name typed by the user when adding a new voice.</summary>
    private string _newVoiceName = string.Empty;

    /// <summary>Validation: true when user attempted to start with an empty name.</summary>
    private bool _showNameRequired;

    /// <summary>
    /// Current background-processing status for the add-voice flow.
    /// Null = no poll in-flight; otherwise "Processing" | "Cloning" | "Ready" | "Failed".
    /// </summary>
    private string? _currentAddStatus;

    /// <summary>
    /// True when upload returned 402 Insufficient_Credits (direct path) after a race.
    /// </summary>
    private bool _showInsufficientCreditsAfterSubmit;

    // ---- Budget flow state ----

    /// <summary>Cached voice economy snapshot — null until fetched.</summary>
    private VoiceEconomyDto? _economy;

    /// <summary>Cached credit balance — null until fetched.</summary>
    private GarreLor.Shared.DTOs.Credits.CreditBalanceDto? _creditBalance;

    /// <summary>True when the user is at the hard voice cap and cannot add more.</summary>
    private bool _showLimitReached;

    /// <summary>
    /// True when the user's wallet balance is below the extra-clone cost.
    /// Preserves already-cloned voices; blocks only the next Add Voice action.
    /// </summary>
    private bool _showInsufficientCreditsGate;

    /// <summary>Idempotency key generated when the user enters the Add Voice flow.</summary>
    private string? _addVoiceIdempotencyKey;

    /// <summary>
    /// True from a successful Recorder.StartAsync until Stop or leaving the flow. It adds the
    /// page's recording class, swaps the Record button for Stop, and is required before the level
    /// bar can show.
    /// </summary>
    private bool _isRecording;
    private IReadOnlyList<AudioInputDevice> _devices = [];
    /// <summary>
    /// Device id passed to Recorder.StartAsync. After consent it is preset to the first listed
    /// device. It stays null when no devices were listed, and the log lines then write "(default)".
    /// </summary>
    private string? _selectedDeviceId;
    /// <summary>
    /// Latest reading from the recorder's LevelChanged event. Stop, Retry and ResetRecordingState
    /// clear it, so an old reading is not drawn on the next attempt.
    /// </summary>
    private RecorderLevel? _lastLevel;
    private bool _isSubmitting;
    /// <summary>
    /// Server verdict for the last submit. While it is non-null the record and upload controls are
    /// hidden, and a rejected verdict renders its reason list with a Retry button.
    /// </summary>
    private SubmitRecordingResultDto? _submitResult;
    private bool _showEmptyAudioError;
    private bool _showSubmitError;
    private bool _showPermissionDenied;
    private bool _showStartError;
    /// <summary>
    /// Kept after the first grant so later Record clicks skip the permission request. A denial
    /// leaves it false, and the next Record click asks again.
    /// </summary>
    private bool _permissionGranted;

    /// <summary>
    /// Picks the page body by a fixed priority: the unavailable message, then the loading spinner,
    /// then the consent step or recorder while adding a voice, and otherwise the voice list. Every
    /// element uses a literal sequence number that must stay unique and in source order across this
    /// method and the helpers it calls, because the renderer compares frames by those numbers when
    /// it diffs.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title component takes its text as child content, so the localised title is wrapped
        // in a RenderFragment lambda.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["PageTitle"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, " ");

        builder.OpenElement(4, "div");
        // When not recording, the null concatenates as an empty string, leaving only the base
        // class plus a trailing space.
        builder.AddAttribute(5, "class", "narration-voice-page " + (_isRecording ? "narration-voice-page--recording" : null));
        builder.AddAttribute(6, "data-testid", "narration-voice-page");
        builder.AddAttribute(7, CssScope);

        // While adding a voice, the hero shows a button that runs HandleBackToList and resets the
        // add flow without navigating. Otherwise it shows a plain link back to /profile.
        if (_addingVoice)
        {
            builder.OpenComponent<PageHero>(8);
            builder.AddComponentParameter(9, "Title", L["AddVoice_Heading"].Value);
            builder.AddAttribute(10, "Breadcrumb", (RenderFragment)(hero =>
            {
                hero.OpenElement(11, "button");
                hero.AddAttribute(12, "type", "button");
                hero.AddAttribute(13, "class", "page-hero__back");
                hero.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackToList));
                hero.AddAttribute(15, "data-testid", "narration-voice-add-back");
                hero.AddAttribute(16, CssScope);
                hero.AddMarkupContent(17, "← ");
                hero.AddContent(18, L["AddVoice_Back"].Value);
                hero.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PageHero>(19);
            builder.AddComponentParameter(20, "Title", L["PageTitle"].Value);
            builder.AddAttribute(21, "Breadcrumb", (RenderFragment)(hero =>
            {
                hero.OpenElement(22, "a");
                hero.AddAttribute(23, "class", "page-hero__back");
                hero.AddAttribute(24, "href", "/profile");
                hero.AddAttribute(25, "data-testid", "narration-voice-back");
                hero.AddAttribute(26, CssScope);
                hero.AddMarkupContent(27, "← ");
                hero.AddContent(28, L["NarrationVoice_BackToProfile"].Value);
                hero.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "os-page__content");
        builder.AddAttribute(31, CssScope);
        // The unavailable check comes before the loading check, so an unavailable page never shows
        // the spinner even if _isLoadingStatus were still true.
        if (!_available)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "narration-voice-page__not-available");
            builder.AddAttribute(34, "data-testid", "voice-not-available");
            builder.AddAttribute(35, CssScope);
            builder.OpenElement(36, "p");
            builder.AddAttribute(37, CssScope);
            builder.AddContent(38, L[_unavailableMessageKey].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_isLoadingStatus)
        {
            // This is a raw markup string, so the scope attribute is written inline instead of
            // through AddAttribute. It has to match CssScope for the page stylesheet to reach
            // these elements.
            builder.AddMarkupContent(39, "<div class=\"narration-voice-page__loading\" aria-busy=\"true\" data-testid=\"voice-status-loading\" b-flb54z2rqb><span class=\"btn-spinner\" aria-hidden=\"true\" b-flb54z2rqb></span></div>");
        }
        else if (_addingVoice)
        {
            // Consent is checked only inside the add flow. The voice list and its actions are
            // reachable without it, but recording and upload are not.
            if (!_consentAccepted)
            {
                RenderConsent(builder);
            }
            else
            {
                RenderRecorder(builder);
            }
        }
        else
        {
            RenderVoiceList(builder);
        }

        builder.CloseElement();
        builder.CloseElement();

        // Each dialog is rendered after the page content whenever its target id is set. It becomes
        // visible only when OnAfterRenderAsync calls garrelorDialog.show with the captured element
        // reference.
        if (_shareConsentVoiceId.HasValue)
        {
            RenderShareConsentDialog(builder);
        }

        if (_unlistConfirmVoiceId.HasValue)
        {
            RenderUnlistDialog(builder);
        }

        if (_deleteConfirmVoiceId.HasValue)
        {
            RenderDeleteDialog(builder);
        }

        // The level bar appears only while recording, and only after the first LevelChanged
        // reading has arrived.
        if (_isRecording && _lastLevel is { } level)
        {
            RenderLevelBar(builder, level);
        }
    }

    /// <summary>
    /// Consent step shown inside the add flow until the stored consent version reaches
    /// ConsentTextVersion. Its single button runs HandleConsentAccept, which records consent and
    /// prepares the microphone.
    /// </summary>
    private void RenderConsent(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "section");
        builder.AddAttribute(41, "class", "narration-voice-page__consent os-page__section");
        builder.AddAttribute(42, CssScope);
        builder.OpenElement(43, "h2");
        builder.AddAttribute(44, CssScope);
        builder.AddContent(45, L["ConsentHeading"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(46, " ");
        builder.OpenElement(47, "p");
        builder.AddAttribute(48, CssScope);
        builder.AddContent(49, L["ConsentBody"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(50, " ");
        builder.OpenElement(51, "button");
        builder.AddAttribute(52, "class", "os-btn os-btn-primary");
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "data-testid", "consent-accept");
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleConsentAccept));
        builder.AddAttribute(56, CssScope);
        builder.AddContent(57, L["ConsentAcceptButton"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the add-voice form: name field, script to read aloud, optional device picker,
    /// alerts, the record and upload controls, and then whichever progress, rejection, ready or
    /// failed panel matches the submit state. Each panel has its own guard field, so more than one
    /// can appear at the same time.
    /// </summary>
    private void RenderRecorder(RenderTreeBuilder builder)
    {
        builder.OpenElement(58, "section");
        builder.AddAttribute(59, "class", "narration-voice-page__recorder os-page__section");
        builder.AddAttribute(60, CssScope);

        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "narration-voice-page__name-field");
        builder.AddAttribute(63, CssScope);
        builder.OpenElement(64, "label");
        builder.AddAttribute(65, "class", "narration-voice-page__name-label");
        builder.AddAttribute(66, "for", "voice-name-input-v2");
        builder.AddAttribute(67, CssScope);
        builder.AddContent(68, L["AddVoice_NameLabel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(69, " ");
        builder.OpenElement(70, "input");
        builder.AddAttribute(71, "id", "voice-name-input-v2");
        builder.AddAttribute(72, "class", "os-input");
        builder.AddAttribute(73, "type", "text");
        builder.AddAttribute(74, "placeholder", L["AddVoice_NamePlaceholder"].Value);
        // This length limit exists only in the browser. No length check is made in this class, and
        // the submit sends the trimmed name.
        builder.AddAttribute(75, "maxlength", "64");
        builder.AddAttribute(76, "data-testid", "voice-name-input");
        builder.AddAttribute(77, "value", BindConverter.FormatValue(_newVoiceName));
        // Bound on change, so _newVoiceName updates when the input is committed, for example on
        // blur, not on each keystroke.
        builder.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder(this, value => _newVoiceName = value ?? string.Empty, _newVoiceName));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(79, CssScope);
        builder.CloseElement();
        // RenderAlert uses sequences 80 to 84 here, which is why the next literal is 85.
        if (_showNameRequired)
        {
            RenderAlert(builder, 80, "AddVoice_NameRequired");
        }
        builder.CloseElement();
        builder.AddMarkupContent(85, " ");

        builder.OpenElement(86, "p");
        builder.AddAttribute(87, "class", "narration-voice-page__instructions");
        builder.AddAttribute(88, CssScope);
        builder.AddContent(89, L["RecordingInstructions"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(90, " ");

        builder.OpenElement(91, "div");
        builder.AddAttribute(92, "class", "narration-voice-page__script");
        builder.AddAttribute(93, CssScope);
        builder.OpenElement(94, "p");
        builder.AddAttribute(95, "class", "narration-voice-page__script-label");
        builder.AddAttribute(96, CssScope);
        builder.AddContent(97, L["RecordingScriptHeading"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(98, " ");
        builder.OpenElement(99, "p");
        builder.AddAttribute(100, "class", "narration-voice-page__script-text");
        builder.AddAttribute(101, CssScope);
        builder.AddContent(102, L["RecordingScript"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // The picker is hidden during recording, when the device is already fixed for StartAsync.
        // It is also hidden when there is at most one device to choose from.
        if (!_isRecording && _devices.Count > 1)
        {
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "narration-voice-page__device");
            builder.AddAttribute(105, CssScope);
            builder.OpenElement(106, "label");
            builder.AddAttribute(107, "for", "mic-select-v2");
            builder.AddAttribute(108, CssScope);
            builder.AddContent(109, L["DeviceLabel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(110, " ");
            builder.OpenElement(111, "select");
            builder.AddAttribute(112, "id", "mic-select-v2");
            builder.AddAttribute(113, "class", "os-input");
            builder.AddAttribute(114, "data-testid", "mic-device-select");
            builder.AddAttribute(115, "value", BindConverter.FormatValue(_selectedDeviceId));
            builder.AddAttribute(116, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedDeviceId = value, _selectedDeviceId));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(117, CssScope);
            // All options share sequence numbers 118 to 121, as loop bodies do. With no key set,
            // the renderer matches options by their order.
            foreach (var device in _devices)
            {
                builder.OpenElement(118, "option");
                builder.AddAttribute(119, "value", device.DeviceId);
                builder.AddAttribute(120, CssScope);
                builder.AddContent(121, device.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // The alert bases 122, 127, 132 and 137 are five apart because RenderAlert uses five
        // sequence numbers per call.
        if (_showPermissionDenied)
        {
            RenderAlert(builder, 122, "MicPermissionDenied");
        }

        if (_showStartError)
        {
            RenderAlert(builder, 127, "StartError");
        }

        if (_showEmptyAudioError)
        {
            RenderAlert(builder, 132, "EmptyAudioError");
        }

        if (_showSubmitError)
        {
            RenderAlert(builder, 137, "SubmitError");
        }

        // Shown when SubmitSampleAsync received a null result. While it shows, showControls is
        // false, so the wallet link replaces the record and upload controls.
        if (_showInsufficientCreditsAfterSubmit)
        {
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "narration-voice-page__credits-gate");
            builder.AddAttribute(144, CssScope);
            RenderAlert(builder, 145, "AddVoice_InsufficientCreditsAfterSubmit");
            builder.AddMarkupContent(150, " ");
            builder.OpenElement(151, "a");
            builder.AddAttribute(152, "class", "os-btn os-btn-primary");
            builder.AddAttribute(153, "href", "/wallet");
            builder.AddAttribute(154, CssScope);
            builder.AddContent(155, L["AddVoice_WalletLink"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Controls show only when nothing is pending: not submitting, no verdict held, no credits
        // panel, and an add status that is unset or Failed. The 'is null or "Failed"' pattern
        // applies to _currentAddStatus alone. For example, after an accepted submit _submitResult
        // is set, so the controls stay hidden until Retry or leaving the flow clears it.
        var showControls = !_isSubmitting
            && _submitResult is null
            && !_showInsufficientCreditsAfterSubmit
            && _currentAddStatus is null or "Failed";
        if (showControls)
        {
            builder.OpenElement(156, "div");
            builder.AddAttribute(157, "class", "narration-voice-page__controls");
            builder.AddAttribute(158, CssScope);
            if (!_isRecording)
            {
                builder.OpenElement(159, "button");
                builder.AddAttribute(160, "class", "os-btn os-btn-primary");
                builder.AddAttribute(161, "type", "button");
                builder.AddAttribute(162, "data-testid", "record-start");
                builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStartRecordingAsync));
                builder.AddAttribute(164, CssScope);
                builder.AddContent(165, L["RecordButton"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(166, "button");
                builder.AddAttribute(167, "class", "os-btn os-btn-danger");
                builder.AddAttribute(168, "type", "button");
                builder.AddAttribute(169, "data-testid", "record-stop");
                builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStopRecordingAsync));
                builder.AddAttribute(171, CssScope);
                builder.AddContent(172, L["StopButton"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "narration-voice-page__upload-area");
            builder.AddAttribute(175, "data-testid", "upload-area");
            builder.AddAttribute(176, CssScope);
            builder.OpenElement(177, "p");
            builder.AddAttribute(178, "class", "narration-voice-page__upload-hint");
            builder.AddAttribute(179, CssScope);
            builder.AddContent(180, L["Upload_Hint"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(181, " ");
            builder.OpenElement(182, "label");
            builder.AddAttribute(183, "class", "os-btn os-btn-ghost narration-voice-page__upload-label");
            builder.AddAttribute(184, "data-testid", "upload-label");
            builder.AddAttribute(185, CssScope);
            builder.AddContent(186, L["Upload_Button"].Value);
            builder.AddMarkupContent(187, " ");
            // The upload picker accepts audio types, and the chosen file goes through
            // OnUploadSelectedAsync into the same submit path that recording uses.
            builder.OpenComponent<InputFile>(188);
            builder.AddComponentParameter(189, "accept", "audio/*");
            builder.AddComponentParameter(190, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnUploadSelectedAsync));
            builder.AddComponentParameter(191, "class", "narration-voice-page__upload-input");
            builder.AddComponentParameter(192, "data-testid", "upload-input");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_isSubmitting)
        {
            RenderBusyStatus(builder, 193, "SubmittingMessage");
        }

        // A rejected verdict lists the server's reasons, and each reason string is used directly
        // as a resource key. A reason with no resource entry therefore shows as the key text
        // itself.
        if (_submitResult is { Accepted: false } rejected)
        {
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "narration-voice-page__rejection");
            builder.AddAttribute(201, CssScope);
            builder.OpenElement(202, "h3");
            builder.AddAttribute(203, CssScope);
            builder.AddContent(204, L["RejectedHeading"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(205, " ");
            builder.OpenElement(206, "p");
            builder.AddAttribute(207, CssScope);
            builder.AddContent(208, L["RejectedBody"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(209, " ");
            builder.OpenElement(210, "ul");
            builder.AddAttribute(211, "class", "narration-voice-page__reasons");
            builder.AddAttribute(212, CssScope);
            foreach (var reason in rejected.Reasons)
            {
                builder.OpenElement(213, "li");
                builder.AddAttribute(214, CssScope);
                builder.AddContent(215, L[reason].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(216, " ");
            builder.OpenElement(217, "button");
            builder.AddAttribute(218, "class", "os-btn os-btn-primary");
            builder.AddAttribute(219, "type", "button");
            builder.AddAttribute(220, "data-testid", "retry-record");
            builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRetry));
            builder.AddAttribute(222, CssScope);
            builder.AddContent(223, L["RetryButton"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The status comes from the submit result and then from PollStatusAsync. Only Cloning,
        // Ready and Failed have a panel here; any other value shows nothing extra.
        if (_currentAddStatus == "Cloning")
        {
            RenderBusyStatus(builder, 224, "CloningMessage");
        }

        // The Ready panel's button runs HandleBackToList, which closes the add flow and refreshes
        // the list and economy.
        if (_currentAddStatus == "Ready")
        {
            builder.OpenElement(230, "div");
            builder.AddAttribute(231, "class", "narration-voice-page__ready-panel");
            builder.AddAttribute(232, "role", "status");
            builder.AddAttribute(233, CssScope);
            builder.OpenElement(234, "h2");
            builder.AddAttribute(235, "class", "narration-voice-page__ready-heading");
            builder.AddAttribute(236, CssScope);
            builder.AddContent(237, L["Ready_Heading"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(238, " ");
            builder.OpenElement(239, "p");
            builder.AddAttribute(240, CssScope);
            builder.AddContent(241, L["Ready_Body"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(242, " ");
            builder.OpenElement(243, "button");
            builder.AddAttribute(244, "class", "os-btn os-btn-secondary");
            builder.AddAttribute(245, "type", "button");
            builder.AddAttribute(246, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackToList));
            builder.AddAttribute(247, CssScope);
            builder.AddContent(248, L["AddVoice_Back"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // On Failed, Retry clears the held verdict and status, so the record and upload controls
        // come back.
        if (_currentAddStatus == "Failed")
        {
            RenderAlert(builder, 249, "FailedMessage");
            builder.AddMarkupContent(254, " ");
            builder.OpenElement(255, "button");
            builder.AddAttribute(256, "class", "os-btn os-btn-primary");
            builder.AddAttribute(257, "type", "button");
            builder.AddAttribute(258, "data-testid", "retry-record");
            builder.AddAttribute(259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRetry));
            builder.AddAttribute(260, CssScope);
            builder.AddContent(261, L["RetryButton"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the voice list or an empty message, then the add-voice area and the
    /// professional-voice link. Each of those last two requires its own feature flag plus
    /// CreditsEnabled.
    /// </summary>
    private void RenderVoiceList(RenderTreeBuilder builder)
    {
        builder.OpenElement(262, "div");
        builder.AddAttribute(263, "class", "narration-voice-page__list-section os-page__section");
        builder.AddAttribute(264, CssScope);
        builder.OpenElement(265, "div");
        builder.AddAttribute(266, "class", "narration-voice-page__section-heading-row");
        builder.AddAttribute(267, CssScope);
        builder.OpenElement(268, "h2");
        builder.AddAttribute(269, "class", "narration-voice-page__section-heading");
        builder.AddAttribute(270, CssScope);
        builder.AddContent(271, L["VoiceList_Heading"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(272, " ");
        builder.OpenComponent<HelpHint>(273);
        builder.AddComponentParameter(274, "HelpKey", "creating-a-voice-clone");
        builder.CloseComponent();
        builder.CloseElement();

        // An empty list still shows the add area below it, so a first voice can be added from
        // here.
        if (_voices.Count == 0)
        {
            builder.OpenElement(275, "p");
            builder.AddAttribute(276, "class", "narration-voice-page__empty");
            builder.AddAttribute(277, "data-testid", "voice-list-empty");
            builder.AddAttribute(278, CssScope);
            builder.AddContent(279, L["VoiceList_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(280, "ul");
            builder.AddAttribute(281, "class", "narration-voice-page__voice-list");
            builder.AddAttribute(282, "data-testid", "voice-list");
            builder.AddAttribute(283, CssScope);
            foreach (var voice in _voices)
            {
                RenderVoiceItem(builder, voice);
            }
            builder.CloseElement();
        }

        // Exactly one of three things shows here, in this priority: the limit message, the credits
        // message with a wallet link, or the Add button. Both flags are set by
        // HandleAddVoiceClickAsync, so the gates appear only after a click and not on page load.
        if (_available && Flags.VoiceExtraClonesEnabled && Flags.CreditsEnabled)
        {
            builder.OpenElement(457, "div");
            builder.AddAttribute(458, "class", "narration-voice-page__add-area");
            builder.AddAttribute(459, CssScope);
            if (_showLimitReached)
            {
                builder.OpenElement(460, "p");
                builder.AddAttribute(461, "class", "narration-voice-page__info");
                builder.AddAttribute(462, "role", "status");
                builder.AddAttribute(463, "data-testid", "voice-limit-message");
                builder.AddAttribute(464, CssScope);
                // If the economy has not loaded, the placeholder receives null, which
                // string.Format writes as an empty string.
                builder.AddContent(465, string.Format(L["AddVoice_LimitReached"].Value, _economy?.MaxVoicesPerUser));
                builder.CloseElement();
            }
            else if (_showInsufficientCreditsGate)
            {
                builder.OpenElement(466, "div");
                builder.AddAttribute(467, "class", "narration-voice-page__credits-gate");
                builder.AddAttribute(468, CssScope);
                builder.OpenElement(469, "p");
                builder.AddAttribute(470, "class", "narration-voice-page__info");
                builder.AddAttribute(471, "role", "status");
                builder.AddAttribute(472, "data-testid", "voice-credits-message");
                builder.AddAttribute(473, CssScope);
                // The cost and balance arguments are formatted the same way: each is written as
                // empty if its snapshot is missing.
                builder.AddContent(474, string.Format(L["AddVoice_InsufficientCredits"].Value, _economy?.ExtraVoiceCloneCost, _creditBalance?.Balance));
                builder.CloseElement();
                builder.AddMarkupContent(475, " ");
                builder.OpenElement(476, "a");
                builder.AddAttribute(477, "class", "os-btn os-btn-primary os-btn-sm");
                builder.AddAttribute(478, "href", "/wallet");
                builder.AddAttribute(479, "data-testid", "voice-wallet-link");
                builder.AddAttribute(480, CssScope);
                builder.AddContent(481, L["AddVoice_WalletLink"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(482, "button");
                builder.AddAttribute(483, "class", "os-btn os-btn-secondary");
                builder.AddAttribute(484, "type", "button");
                builder.AddAttribute(485, "data-testid", "voice-add");
                builder.AddAttribute(486, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAddVoiceClickAsync));
                // Disabled until the economy loads, because HandleAddVoiceClickAsync needs its
                // counts and returns early without them. Meanwhile the label shows loading text
                // instead of the clone cost.
                builder.AddAttribute(487, "disabled", _economy is null);
                builder.AddAttribute(488, CssScope);
                if (_economy is not null)
                {
                    builder.AddContent(489, string.Format(L["AddVoice_Button"].Value, _economy.ExtraVoiceCloneCost));
                }
                else
                {
                    builder.AddContent(490, L["VoicePicker_Loading"].Value);
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The professional-voice entry is only a link to its own page. This class keeps no state
        // for it.
        if (_available && Flags.VoiceCloningPvcEnabled && Flags.CreditsEnabled)
        {
            builder.OpenElement(491, "div");
            builder.AddAttribute(492, "class", "narration-voice-page__pvc-area");
            builder.AddAttribute(493, "data-testid", "pvc-entry");
            builder.AddAttribute(494, CssScope);
            builder.OpenElement(495, "a");
            builder.AddAttribute(496, "class", "os-btn os-btn-secondary");
            builder.AddAttribute(497, "href", "/profile/professional-voice");
            builder.AddAttribute(498, "data-testid", "pvc-link");
            builder.AddAttribute(499, CssScope);
            builder.AddContent(500, L["Pvc_Button"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one list row: the name or rename box, the status and default badges, then the demo,
    /// action, re-record, cloning and sharing areas. Each area is guarded by the voice's status,
    /// its default flag or page-level fields. The demo and re-record fields are shared across the
    /// whole page, so they always apply to whichever voice is the default.
    /// </summary>
    private void RenderVoiceItem(RenderTreeBuilder builder, AuthorVoiceDto voice)
    {
        // Only one row can be in rename mode at a time, because the page keeps a single id and a
        // single draft value.
        var isRenaming = _renamingVoiceId == voice.Id;

        builder.OpenElement(284, "li");
        builder.AddAttribute(285, "class", "narration-voice-page__voice-item");
        builder.AddAttribute(286, "data-testid", "voice-row-" + voice.Id);
        builder.AddAttribute(287, CssScope);

        builder.OpenElement(288, "div");
        builder.AddAttribute(289, "class", "narration-voice-page__voice-header");
        builder.AddAttribute(290, CssScope);
        if (isRenaming)
        {
            builder.OpenElement(291, "input");
            builder.AddAttribute(292, "class", "os-input narration-voice-page__rename-input");
            builder.AddAttribute(293, "type", "text");
            builder.AddAttribute(294, "maxlength", "64");
            builder.AddAttribute(295, "placeholder", L["Voice_Rename_Placeholder"].Value);
            builder.AddAttribute(296, "data-testid", "voice-rename-input-" + voice.Id);
            builder.AddAttribute(297, "value", BindConverter.FormatValue(_renameValue));
            builder.AddAttribute(298, "onchange", EventCallback.Factory.CreateBinder(this, value => _renameValue = value ?? string.Empty, _renameValue));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(299, CssScope);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(300, "span");
            builder.AddAttribute(301, "class", "narration-voice-page__voice-name");
            builder.AddAttribute(302, CssScope);
            builder.AddContent(303, voice.Name);
            builder.CloseElement();
        }

        builder.OpenElement(304, "div");
        builder.AddAttribute(305, "class", "narration-voice-page__voice-badges");
        builder.AddAttribute(306, CssScope);
        builder.OpenElement(307, "span");
        // The status is lowercased into a modifier class, so "Ready" becomes
        // narration-voice-page__status-badge--ready. The visible text comes from StatusLabel.
        builder.AddAttribute(308, "class", "narration-voice-page__status-badge narration-voice-page__status-badge--" + voice.Status.ToLowerInvariant());
        builder.AddAttribute(309, CssScope);
        builder.AddContent(310, StatusLabel(voice.Status));
        builder.CloseElement();
        if (voice.IsDefault)
        {
            builder.OpenElement(311, "span");
            builder.AddAttribute(312, "class", "narration-voice-page__default-badge");
            builder.AddAttribute(313, CssScope);
            builder.AddContent(314, L["Voice_Default_Badge"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The demo area appears only on the default voice once it is Ready. As soon as a URL is
        // held, the audio element replaces the play button.
        if (voice.IsDefault && voice.Status == "Ready")
        {
            builder.OpenElement(315, "div");
            builder.AddAttribute(316, "class", "narration-voice-page__demo-area");
            builder.AddAttribute(317, CssScope);
            if (_demoUrl is null)
            {
                if (_isDemoGenerating)
                {
                    RenderBusyStatus(builder, 318, "Demo_Generating");
                }
                else
                {
                    if (_showDemoError)
                    {
                        RenderAlert(builder, 324, "Demo_Error");
                    }

                    builder.OpenElement(329, "button");
                    builder.AddAttribute(330, "class", "os-btn os-btn-secondary os-btn-sm");
                    builder.AddAttribute(331, "type", "button");
                    builder.AddAttribute(332, "data-testid", "demo-play");
                    builder.AddAttribute(333, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandlePlayDemoAsync));
                    builder.AddAttribute(334, CssScope);
                    builder.AddContent(335, L["Demo_PlayButton"].Value);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(336, "audio");
                builder.AddAttribute(337, "controls");
                builder.AddAttribute(338, "src", _demoUrl);
                builder.AddAttribute(339, "class", "narration-voice-page__demo-audio");
                builder.AddAttribute(340, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(341, "div");
        builder.AddAttribute(342, "class", "narration-voice-page__voice-actions");
        builder.AddAttribute(343, CssScope);
        if (isRenaming)
        {
            builder.OpenElement(344, "button");
            builder.AddAttribute(345, "class", "os-btn os-btn-primary os-btn-sm");
            builder.AddAttribute(346, "type", "button");
            // Each lambda captures this row's voice, so the shared handler receives the right id
            // for the button that was clicked.
            builder.AddAttribute(347, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleRenameSaveAsync(voice.Id)));
            builder.AddAttribute(348, "data-testid", "voice-rename-save-" + voice.Id);
            builder.AddAttribute(349, CssScope);
            builder.AddContent(350, L["Voice_Rename_Save"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(351, " ");
            builder.OpenElement(352, "button");
            builder.AddAttribute(353, "class", "os-btn os-btn-ghost os-btn-sm");
            builder.AddAttribute(354, "type", "button");
            builder.AddAttribute(355, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRenameCancel));
            builder.AddAttribute(356, "data-testid", "voice-rename-cancel-" + voice.Id);
            builder.AddAttribute(357, CssScope);
            builder.AddContent(358, L["Voice_Rename_Cancel"].Value);
            builder.CloseElement();
        }
        else
        {
            // Set-default is left out for the current default. Rename and Delete are offered on
            // every row, including the default.
            if (!voice.IsDefault)
            {
                builder.OpenElement(359, "button");
                builder.AddAttribute(360, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(361, "type", "button");
                builder.AddAttribute(362, "data-testid", "voice-set-default-" + voice.Id);
                builder.AddAttribute(363, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSetDefaultAsync(voice.Id)));
                builder.AddAttribute(364, CssScope);
                builder.AddContent(365, L["Voice_SetDefault"].Value);
                builder.CloseElement();
            }

            builder.OpenElement(366, "button");
            builder.AddAttribute(367, "class", "os-btn os-btn-ghost os-btn-sm");
            builder.AddAttribute(368, "type", "button");
            builder.AddAttribute(369, "data-testid", "voice-rename-" + voice.Id);
            builder.AddAttribute(370, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleRenameStart(voice.Id, voice.Name)));
            builder.AddAttribute(371, CssScope);
            builder.AddContent(372, L["Voice_Rename"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(373, " ");
            builder.OpenElement(374, "button");
            builder.AddAttribute(375, "class", "os-btn os-btn-danger os-btn-sm");
            builder.AddAttribute(376, "type", "button");
            builder.AddAttribute(377, "data-testid", "voice-delete-" + voice.Id);
            builder.AddAttribute(378, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDeleteRequestAsync(voice.Id)));
            builder.AddAttribute(379, CssScope);
            builder.AddContent(380, L["Voice_Delete"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Re-record card for the default Ready voice. Requested shows a pending note. Denied shows
        // a note plus the request button again. Approved shows nothing. Any other value, such as
        // the initial "None", shows the button.
        if (voice.IsDefault && voice.Status == "Ready")
        {
            builder.OpenElement(381, "div");
            builder.AddAttribute(382, "class", "narration-voice-page__rerecord-area");
            builder.AddAttribute(383, CssScope);
            if (_reRecordStatus == "Requested")
            {
                builder.OpenElement(384, "p");
                builder.AddAttribute(385, "class", "narration-voice-page__rerecord-pending");
                builder.AddAttribute(386, "aria-live", "polite");
                builder.AddAttribute(387, "data-testid", "rerecord-pending");
                builder.AddAttribute(388, CssScope);
                builder.AddContent(389, L["ReRecord_Pending"].Value);
                builder.CloseElement();
            }
            else if (_reRecordStatus == "Denied")
            {
                builder.OpenElement(390, "p");
                builder.AddAttribute(391, "class", "narration-voice-page__rerecord-denied");
                builder.AddAttribute(392, "aria-live", "polite");
                builder.AddAttribute(393, "data-testid", "rerecord-denied");
                builder.AddAttribute(394, CssScope);
                builder.AddContent(395, L["ReRecord_Denied"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(396, " ");
                builder.OpenElement(397, "button");
                builder.AddAttribute(398, "class", "os-btn os-btn-secondary os-btn-sm");
                builder.AddAttribute(399, "type", "button");
                builder.AddAttribute(400, "data-testid", "rerecord-request");
                builder.AddAttribute(401, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRequestReRecordAsync));
                builder.AddAttribute(402, CssScope);
                builder.AddContent(403, L["ReRecord_Button"].Value);
                builder.CloseElement();
            }
            else if (_reRecordStatus != "Approved")
            {
                builder.OpenElement(404, "button");
                builder.AddAttribute(405, "class", "os-btn os-btn-secondary os-btn-sm");
                builder.AddAttribute(406, "type", "button");
                builder.AddAttribute(407, "data-testid", "rerecord-request");
                builder.AddAttribute(408, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRequestReRecordAsync));
                builder.AddAttribute(409, CssScope);
                builder.AddContent(410, L["ReRecord_Button"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The default voice gets no cloning spinner here; other rows show one while their status
        // is Cloning.
        if (!voice.IsDefault && voice.Status == "Cloning")
        {
            RenderBusyStatus(builder, 411, "CloningMessage");
        }

        // The share area needs a Ready voice plus the sharing and credits flags. With no listing
        // the row shows Share. With a listing it shows the listing badge, any rejection reason and
        // the earnings line, then Unlist for Listed, Pending or Suspended, Share for Unlisted or
        // Rejected, and no button for any other status.
        if (voice.Status == "Ready" && Flags.VoiceSharingEnabled && Flags.CreditsEnabled)
        {
            var listing = _sharedVoicesByVoiceId.GetValueOrDefault(voice.Id);
            builder.OpenElement(417, "div");
            builder.AddAttribute(418, "class", "narration-voice-page__share-area");
            builder.AddAttribute(419, CssScope);
            if (listing is not null)
            {
                builder.OpenElement(420, "div");
                builder.AddAttribute(421, "class", "narration-voice-page__listing-status");
                builder.AddAttribute(422, "data-testid", "voice-listing-status-" + voice.Id);
                builder.AddAttribute(423, CssScope);
                builder.OpenElement(424, "span");
                builder.AddAttribute(425, "class", "narration-voice-page__listing-status-badge narration-voice-page__listing-status-badge--" + listing.Status.ToLowerInvariant());
                builder.AddAttribute(426, CssScope);
                builder.AddContent(427, ListingStatusLabel(listing.Status));
                builder.CloseElement();
                if (listing.Status == "Rejected" && listing.RejectionReason is not null)
                {
                    builder.OpenElement(428, "span");
                    builder.AddAttribute(429, "class", "narration-voice-page__listing-rejection-reason");
                    builder.AddAttribute(430, CssScope);
                    builder.AddContent(431, listing.RejectionReason);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // There is one earnings object for the whole page, so the same total appears on
                // every row that has a listing.
                if (_sharedVoiceEarnings is not null)
                {
                    builder.OpenElement(432, "p");
                    builder.AddAttribute(433, "class", "narration-voice-page__earnings");
                    builder.AddAttribute(434, CssScope);
                    builder.AddContent(435, string.Format(L["Voice_Share_Earnings"].Value, _sharedVoiceEarnings.TotalEarned));
                    builder.CloseElement();
                }

                if (listing.Status is "Listed" or "Pending" or "Suspended")
                {
                    builder.OpenElement(436, "button");
                    builder.AddAttribute(437, "class", "os-btn os-btn-ghost os-btn-sm");
                    builder.AddAttribute(438, "type", "button");
                    builder.AddAttribute(439, "data-testid", "voice-unlist-" + voice.Id);
                    // Both ids are captured: the voice id controls whether the unlist dialog
                    // renders, and the listing id is what the unlist call sends.
                    builder.AddAttribute(440, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleUnlistRequestAsync(voice.Id, listing.Id)));
                    builder.AddAttribute(441, CssScope);
                    builder.AddContent(442, L["Voice_Unlist"].Value);
                    builder.CloseElement();
                }
                else if (listing.Status is "Unlisted" or "Rejected")
                {
                    builder.OpenElement(443, "button");
                    builder.AddAttribute(444, "class", "os-btn os-btn-ghost os-btn-sm");
                    builder.AddAttribute(445, "type", "button");
                    builder.AddAttribute(446, "data-testid", "voice-share-" + voice.Id);
                    builder.AddAttribute(447, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleShareRequestAsync(voice.Id)));
                    builder.AddAttribute(448, CssScope);
                    builder.AddContent(449, L["Voice_Share"].Value);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(450, "button");
                builder.AddAttribute(451, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(452, "type", "button");
                builder.AddAttribute(453, "data-testid", "voice-share-" + voice.Id);
                builder.AddAttribute(454, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleShareRequestAsync(voice.Id)));
                builder.AddAttribute(455, CssScope);
                builder.AddContent(456, L["Voice_Share"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Sharing consent dialog. It is rendered while _shareConsentVoiceId is set and opened by
    /// script after that render; the confirm action sends SharingConsentVersion with the voice id.
    /// </summary>
    private void RenderShareConsentDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(501, "dialog");
        builder.AddAttribute(502, "class", "narration-voice-page__share-dialog");
        builder.AddAttribute(503, "data-testid", "voice-share-consent-dialog");
        builder.AddAttribute(504, CssScope);
        // The captured reference is what garrelorDialog.show and garrelorDialog.close receive. It
        // only points at the element after this dialog has been rendered once.
        builder.AddElementReferenceCapture(505, value => _shareConsentDialog = value);
        builder.OpenElement(506, "h2");
        builder.AddAttribute(507, "class", "narration-voice-page__share-dialog-heading");
        builder.AddAttribute(508, CssScope);
        builder.AddContent(509, L["Voice_Share_ConsentHeading"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(510, " ");
        builder.OpenElement(511, "p");
        builder.AddAttribute(512, "class", "narration-voice-page__share-dialog-msg");
        builder.AddAttribute(513, CssScope);
        builder.AddContent(514, L["Voice_Share_ConsentBody"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(515, " ");
        builder.OpenElement(516, "div");
        builder.AddAttribute(517, "class", "narration-voice-page__share-dialog-actions");
        builder.AddAttribute(518, CssScope);
        builder.OpenElement(519, "button");
        builder.AddAttribute(520, "type", "button");
        builder.AddAttribute(521, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(522, "data-testid", "voice-share-consent-cancel");
        builder.AddAttribute(523, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShareConsentCancel));
        builder.AddAttribute(524, CssScope);
        // The cancel label reuses the rename-cancel resource, as the unlist and delete dialogs
        // also do.
        builder.AddContent(525, L["Voice_Rename_Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(526, " ");
        builder.OpenElement(527, "button");
        builder.AddAttribute(528, "type", "button");
        builder.AddAttribute(529, "class", "os-btn os-btn-primary os-btn-sm");
        builder.AddAttribute(530, "data-testid", "voice-share-consent-confirm");
        // Disabled and showing a spinner while the create call runs, which blocks a second click
        // from sending another request.
        builder.AddAttribute(531, "disabled", _isSharingBusy);
        builder.AddAttribute(532, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShareConsentConfirmAsync));
        builder.AddAttribute(533, CssScope);
        if (_isSharingBusy)
        {
            builder.AddMarkupContent(534, "<span class=\"btn-spinner\" aria-hidden=\"true\" b-flb54z2rqb></span>");
        }
        builder.AddContent(535, L["Voice_Share_ConsentAccept"].Value);
        builder.CloseElement();
        builder.CloseElement();
        // The error is drawn inside the dialog. After a null share result the dialog is still
        // open, so the message appears next to the buttons.
        if (_showShareError)
        {
            RenderAlert(builder, 536, "Voice_Share_Error");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Unlist confirmation dialog. It follows the same open-after-render pattern as the share
    /// dialog and renders while _unlistConfirmVoiceId is set.
    /// </summary>
    private void RenderUnlistDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(541, "dialog");
        builder.AddAttribute(542, "class", "narration-voice-page__share-dialog");
        builder.AddAttribute(543, "data-testid", "voice-unlist-confirm-dialog");
        builder.AddAttribute(544, CssScope);
        builder.AddElementReferenceCapture(545, value => _unlistDialog = value);
        builder.OpenElement(546, "p");
        builder.AddAttribute(547, "class", "narration-voice-page__share-dialog-msg");
        builder.AddAttribute(548, CssScope);
        builder.AddContent(549, L["Voice_Unlist_Confirm"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(550, " ");
        builder.OpenElement(551, "div");
        builder.AddAttribute(552, "class", "narration-voice-page__share-dialog-actions");
        builder.AddAttribute(553, CssScope);
        builder.OpenElement(554, "button");
        builder.AddAttribute(555, "type", "button");
        builder.AddAttribute(556, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(557, "data-testid", "voice-unlist-cancel");
        builder.AddAttribute(558, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUnlistCancel));
        builder.AddAttribute(559, CssScope);
        builder.AddContent(560, L["Voice_Rename_Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(561, " ");
        builder.OpenElement(562, "button");
        builder.AddAttribute(563, "type", "button");
        builder.AddAttribute(564, "class", "os-btn os-btn-danger os-btn-sm");
        builder.AddAttribute(565, "data-testid", "voice-unlist-confirm");
        builder.AddAttribute(566, "disabled", _isSharingBusy);
        builder.AddAttribute(567, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUnlistConfirmAsync));
        builder.AddAttribute(568, CssScope);
        if (_isSharingBusy)
        {
            builder.AddMarkupContent(569, "<span class=\"btn-spinner\" aria-hidden=\"true\" b-flb54z2rqb></span>");
        }
        builder.AddContent(570, L["Voice_Unlist"].Value);
        builder.CloseElement();
        builder.CloseElement();
        if (_showUnlistError)
        {
            builder.OpenElement(571, "p");
            builder.AddAttribute(572, "class", "narration-voice-page__error");
            builder.AddAttribute(573, "role", "alert");
            builder.AddAttribute(574, "data-testid", "voice-unlist-error");
            builder.AddAttribute(575, CssScope);
            builder.AddContent(576, L["Voice_Unlist_Error"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Delete confirmation dialog. It puts the voice's quoted name before the confirm text when the
    /// id still matches a loaded voice, and falls back to the bare text when it does not, for
    /// example after a refresh removed that voice.
    /// </summary>
    private void RenderDeleteDialog(RenderTreeBuilder builder)
    {
        var target = _voices.FirstOrDefault(v => v.Id == _deleteConfirmVoiceId);
        builder.OpenElement(577, "dialog");
        builder.AddAttribute(578, "class", "narration-voice-page__delete-dialog");
        builder.AddAttribute(579, "data-testid", "voice-delete-confirm-dialog");
        builder.AddAttribute(580, CssScope);
        builder.AddElementReferenceCapture(581, value => _deleteDialog = value);
        builder.OpenElement(582, "p");
        builder.AddAttribute(583, "class", "narration-voice-page__delete-dialog-msg");
        builder.AddAttribute(584, CssScope);
        if (target is not null)
        {
            // Inside the interpolated string, the LocalizedString is written out as its Value.
            builder.AddContent(585, $"\"{target.Name}\" — {L["Voice_Delete_Confirm"]}");
        }
        else
        {
            builder.AddContent(586, L["Voice_Delete_Confirm"].Value);
        }
        builder.CloseElement();
        builder.AddMarkupContent(587, " ");
        builder.OpenElement(588, "div");
        builder.AddAttribute(589, "class", "narration-voice-page__delete-dialog-actions");
        builder.AddAttribute(590, CssScope);
        builder.OpenElement(591, "button");
        builder.AddAttribute(592, "type", "button");
        builder.AddAttribute(593, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(594, "data-testid", "voice-delete-cancel");
        builder.AddAttribute(595, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDeleteCancel));
        builder.AddAttribute(596, CssScope);
        builder.AddContent(597, L["Voice_Rename_Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(598, " ");
        builder.OpenElement(599, "button");
        builder.AddAttribute(600, "type", "button");
        builder.AddAttribute(601, "class", "os-btn os-btn-danger os-btn-sm");
        builder.AddAttribute(602, "data-testid", "voice-delete-confirm");
        builder.AddAttribute(603, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDeleteConfirmAsync));
        builder.AddAttribute(604, CssScope);
        builder.AddContent(605, L["Voice_Delete"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the live input meter from the latest recorder reading: a fill width taken from the RMS
    /// level, plus at most one hint chosen by priority: clipping, then too quiet, then the noise
    /// floor when it is finite.
    /// </summary>
    private void RenderLevelBar(RenderTreeBuilder builder, RecorderLevel level)
    {
        // Maps RMS from −60..0 on the same dBFS scale as TooQuietThresholdDbfs onto 0..100
        // percent. For example, −30 gives (−30 + 60) / 60 × 100 = 50, and −40 gives about 33.3.
        // Values at or below −60 clamp to 0, and values at or above 0 clamp to 100.
        var fillPercent = Math.Clamp((level.Rms + 60d) / 60d * 100d, 0d, 100d);

        builder.OpenElement(606, "div");
        builder.AddAttribute(607, "class", "narration-voice-page__levelbar");
        builder.AddAttribute(608, "aria-live", "polite");
        builder.AddAttribute(609, "data-testid", "mic-level-bar");
        builder.AddAttribute(610, CssScope);
        builder.OpenElement(611, "div");
        builder.AddAttribute(612, "class", "narration-voice-page__levelbar-track");
        builder.AddAttribute(613, CssScope);
        builder.OpenElement(614, "div");
        builder.AddAttribute(615, "class", "narration-voice-page__levelbar-fill " + (level.Clipping ? "is-clipping" : null));
        // Formatted with the invariant culture so the CSS width always uses a dot as the decimal
        // separator, for example 33.3…% rather than 33,3…% in cultures that use a comma.
        builder.AddAttribute(616, "style", "width: " + fillPercent.ToString(CultureInfo.InvariantCulture) + "%");
        builder.AddAttribute(617, "aria-hidden", "true");
        builder.AddAttribute(618, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        if (level.Clipping)
        {
            builder.OpenElement(619, "span");
            builder.AddAttribute(620, "class", "narration-voice-page__levelbar-hint is-clipping");
            builder.AddAttribute(621, CssScope);
            builder.AddContent(622, L["LevelClipping"].Value);
            builder.CloseElement();
        }
        else if (level.Rms < TooQuietThresholdDbfs)
        {
            builder.OpenElement(623, "span");
            builder.AddAttribute(624, "class", "narration-voice-page__levelbar-hint is-quiet");
            builder.AddAttribute(625, CssScope);
            builder.AddContent(626, L["LevelTooQuiet"].Value);
            builder.CloseElement();
        }
        else if (!double.IsInfinity(level.NoiseFloorDbfs))
        {
            builder.OpenElement(627, "span");
            builder.AddAttribute(628, "class", "narration-voice-page__levelbar-hint");
            builder.AddAttribute(629, "data-testid", "mic-noise-floor");
            builder.AddAttribute(630, CssScope);
            builder.AddContent(631, string.Format(L["LevelNoiseFloor"].Value, level.NoiseFloorDbfs));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>Renders a localised error paragraph; uses five sequence numbers from <paramref name="sequence"/>.</summary>
    private void RenderAlert(RenderTreeBuilder builder, int sequence, string key)
    {
        // Callers pass bases at least five apart (80, 122, 127, 132, …), so no two frames from
        // different calls share a number.
        builder.OpenElement(sequence, "p");
        builder.AddAttribute(sequence + 1, "class", "narration-voice-page__error");
        builder.AddAttribute(sequence + 2, "role", "alert");
        builder.AddAttribute(sequence + 3, CssScope);
        builder.AddContent(sequence + 4, L[key].Value);
        builder.CloseElement();
    }

    /// <summary>Renders a spinner status line; uses six sequence numbers from <paramref name="sequence"/>.</summary>
    private void RenderBusyStatus(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenElement(sequence, "p");
        builder.AddAttribute(sequence + 1, "class", "narration-voice-page__status");
        builder.AddAttribute(sequence + 2, "aria-live", "polite");
        builder.AddAttribute(sequence + 3, CssScope);
        // The spinner markup carries the scope attribute inline and ends with a space that
        // separates it from the message text.
        builder.AddMarkupContent(sequence + 4, "<span class=\"btn-spinner\" aria-hidden=\"true\" b-flb54z2rqb></span> ");
        builder.AddContent(sequence + 5, L[key].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// Runs once before the first render. The gate needs both voice-cloning flags, a premium user
    /// and the writer role. A failing gate reports the first failed check in that order; for
    /// example, flags on with neither premium nor writer gives "NotAvailable_NotPremium".
    /// </summary>
    protected override void OnInitialized()
    {
        var gateOpen = Flags.VoiceCloningEnabled && Flags.VoiceCloningIvcEnabled;
        // A missing current user counts as not premium.
        var isPremium = AuthState.CurrentUser?.IsPremium ?? false;
        var isWriter = AuthState.IsWriter;
        _available = gateOpen && isPremium && isWriter;
        if (_available)
        {
            // Meter events are subscribed only when the page is usable. Dispose unsubscribes in
            // every case.
            Recorder.LevelChanged += HandleLevelChanged;
        }
        else
        {
            _unavailableMessageKey = !gateOpen
                ? "NotAvailable_FeatureDisabled"
                : !isPremium
                    ? "NotAvailable_NotPremium"
                    : "NotAvailable_NotWriter";
            // Telemetry is sent without awaiting, so the unavailable message renders without
            // waiting for the send.
            _ = Telemetry.CaptureMessageAsync(
                TelemetryLevel.Warning,
                "Voice cloning gate blocked",
                new Dictionary<string, object?>
                {
                    ["reason"] = _unavailableMessageKey,
                    ["voiceCloningEnabled"] = Flags.VoiceCloningEnabled,
                    ["voiceCloningIvcEnabled"] = Flags.VoiceCloningIvcEnabled,
                    ["isPremium"] = isPremium,
                    ["isWriter"] = isWriter,
                    ["roles"] = string.Join(",", AuthState.CurrentUser?.Roles ?? []),
                });
            // Cleared here because OnAfterRenderAsync loads nothing for an unavailable page.
            _isLoadingStatus = false;
        }
    }

    /// <summary>
    /// After the first successful render, load all voices + consent version in parallel
    /// so the correct UI is shown immediately without a flash of the wrong state.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Data loads only on the first render, and _statusLoaded blocks a second pass. The five
        // requests run in parallel. A turned-off feature is replaced by an already-completed task
        // holding null or an empty list, so Task.WhenAll always waits on five tasks.
        if (firstRender && _available && !_statusLoaded)
        {
            _statusLoaded = true;

            _ = AuthState.IsLoggedIn;

            try
            {
                var voicesTask = Api.GetAuthorVoicesAsync(_disposalCts.Token);
                var economyTask = Flags.VoiceExtraClonesEnabled && Flags.CreditsEnabled
                    ? Api.GetVoiceEconomyAsync(_disposalCts.Token)
                    : Task.FromResult<VoiceEconomyDto?>(null);
                var statusTask = Api.GetAuthorVoiceStatusAsync(_disposalCts.Token);
                var sharedVoicesTask = Flags.VoiceSharingEnabled && Flags.CreditsEnabled
                    ? Api.GetMySharedVoicesAsync(_disposalCts.Token)
                    : Task.FromResult<IReadOnlyList<GarreLor.Shared.DTOs.SharedVoiceListingDto>>([]);
                var sharedEarningsTask = Flags.VoiceSharingEnabled && Flags.CreditsEnabled
                    ? Api.GetSharedVoiceEarningsAsync(_disposalCts.Token)
                    : Task.FromResult<SharedVoiceEarningsDto?>(null);
                await Task.WhenAll(voicesTask, economyTask, statusTask, sharedVoicesTask, sharedEarningsTask);

                _voices = voicesTask.Result ?? [];
                _economy = economyTask.Result;
                var status = statusTask.Result;
                var sharedVoices = sharedVoicesTask.Result ?? [];
                // ToDictionary requires every listing to have a distinct AuthorVoiceId; a repeated
                // id throws ArgumentException.
                _sharedVoicesByVoiceId = sharedVoices.ToDictionary(l => l.AuthorVoiceId);
                _sharedVoiceEarnings = sharedEarningsTask.Result;
                var version = status?.ConsentTextVersion ?? 0;
                // Consent counts only if the stored version is at least ConsentTextVersion. A
                // stored 1, or a missing status read as 0, sends the user through the consent step
                // again when adding a voice.
                _consentAccepted = version >= ConsentTextVersion;

                // Initialise the main-voice re-record card state from the server response.
                if (status is not null)
                {
                    // A missing status leaves the initial "None", which renders the re-record
                    // request button.
                    _reRecordStatus = status.ReRecordStatus;
                }

                _isLoadingStatus = false;
                // Changes made in OnAfterRenderAsync are not drawn until StateHasChanged is
                // called, so the list replaces the spinner only here.
                await InvokeAsync(StateHasChanged);
            }
            catch (OperationCanceledException)
            {
                // Component disposed before load finished — safe to swallow.
            }
        }

        // Dialogs are opened here and not in the click handlers, because the element reference
        // exists only once the dialog has been rendered. Each flag is cleared before the show call
        // so that it runs once per request.
        if (_openDeleteDialogOnNextRender)
        {
            _openDeleteDialogOnNextRender = false;
            await Js.InvokeVoidAsync("garrelorDialog.show", _deleteDialog);
        }

        if (_openShareConsentDialogOnNextRender)
        {
            _openShareConsentDialogOnNextRender = false;
            await Js.InvokeVoidAsync("garrelorDialog.show", _shareConsentDialog);
        }

        if (_openUnlistDialogOnNextRender)
        {
            _openUnlistDialogOnNextRender = false;
            await Js.InvokeVoidAsync("garrelorDialog.show", _unlistDialog);
        }
    }

    /// <summary>
    /// Maps known voice statuses to localised labels and shows any other value raw. The
    /// LocalizedString results convert implicitly to string.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "Pending" => L["Voice_Status_Pending"],
        "Cloning" => L["Voice_Status_Cloning"],
        "Ready" => L["Voice_Status_Ready"],
        "Failed" => L["Voice_Status_Failed"],
        _ => status,
    };

    // ---- Multi-voice action handlers ----------------------------------------

    private async Task HandleSetDefaultAsync(int voiceId)
    {
        _ = AuthState.IsLoggedIn;
        // On a false result nothing changes and no message is shown. On success the whole list is
        // fetched again, so the default badges reflect the server's list and not a local edit.
        var ok = await Api.SetDefaultVoiceAsync(voiceId, _disposalCts.Token);
        if (ok)
        {
            _ = AuthState.IsLoggedIn;
            var list = await Api.GetAuthorVoicesAsync(_disposalCts.Token);
            _voices = list ?? [];
            // Hide demo player area when user switches to a different voice.
            _demoUrl = null;
            _showDemoError = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Opens the rename box on one row, pre-filled with the current name. Starting a rename on
    /// another row replaces both the id and the draft.
    /// </summary>
    private void HandleRenameStart(int voiceId, string currentName)
    {
        _renamingVoiceId = voiceId;
        _renameValue = currentName;
    }

    private void HandleRenameCancel()
    {
        _renamingVoiceId = null;
        _renameValue = string.Empty;
    }

    /// <summary>
    /// A blank or whitespace draft is ignored and the box stays open. Otherwise the trimmed name is
    /// sent. The list is fetched again only on success, but the box closes either way, so an
    /// unsuccessful rename shows the old name with no message.
    /// </summary>
    private async Task HandleRenameSaveAsync(int voiceId)
    {
        if (string.IsNullOrWhiteSpace(_renameValue))
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        var ok = await Api.RenameVoiceAsync(voiceId, _renameValue.Trim(), _disposalCts.Token);
        if (ok)
        {
            _ = AuthState.IsLoggedIn;
            var list = await Api.GetAuthorVoicesAsync(_disposalCts.Token);
            _voices = list ?? [];
        }

        _renamingVoiceId = null;
        _renameValue = string.Empty;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Shows the native confirm dialog for deleting the voice. The actual deletion
    /// only occurs when the user confirms via the dialog buttons.
    /// </summary>
    private async Task HandleDeleteRequestAsync(int voiceId)
    {
        // Only sets state here. The dialog element has to exist in the next render before
        // OnAfterRenderAsync can open it.
        _deleteConfirmVoiceId = voiceId;
        _openDeleteDialogOnNextRender = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Closes the delete-confirm dialog without deleting.</summary>
    private async Task HandleDeleteCancel()
    {
        // The close call runs before the id is cleared, because clearing the id removes the dialog
        // element from the next render.
        await Js.InvokeVoidAsync("garrelorDialog.close", _deleteDialog);
        _deleteConfirmVoiceId = null;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Confirms deletion and closes the dialog.</summary>
    private async Task HandleDeleteConfirmAsync()
    {
        // The dialog is closed and the id is copied and cleared before the server calls, so the
        // dialog is already gone while they run.
        await Js.InvokeVoidAsync("garrelorDialog.close", _deleteDialog);
        var voiceId = _deleteConfirmVoiceId;
        _deleteConfirmVoiceId = null;
        if (voiceId is null)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        // The outcome of the delete call is not read. The list is always fetched again, and the
        // limit message is cleared because a slot may now be free. The economy is refreshed only
        // if it had loaded before, and the old snapshot is kept if the refresh returns null.
        await Api.DeleteVoiceAsync(voiceId.Value, _disposalCts.Token);

        _ = AuthState.IsLoggedIn;
        var list = await Api.GetAuthorVoicesAsync(_disposalCts.Token);
        _voices = list ?? [];
        _showLimitReached = false;
        if (_economy is not null)
        {
            _ = AuthState.IsLoggedIn;
            var refreshedEconomy = await Api.GetVoiceEconomyAsync(_disposalCts.Token);
            _economy = refreshedEconomy ?? _economy;
        }

        await InvokeAsync(StateHasChanged);
    }

    // ---- Voice Sharing (Chunk B.5 — Track B frontend) ------------------------
    //
    // Creator-side sharing controls: share with consent, unlist, listing status and earnings.

    /// <summary>Current consent text version the client shows on the sharing consent dialog.</summary>
    private const int SharingConsentVersion = 1;

    /// <summary>Sharing listings owned by the caller, indexed by their voice id.</summary>
    private IReadOnlyDictionary<int, SharedVoiceListingDto> _sharedVoicesByVoiceId =
        new Dictionary<int, SharedVoiceListingDto>();

    /// <summary>Caller's aggregate sharing earnings; null when the request failed or sharing is off.</summary>
    private SharedVoiceEarningsDto? _sharedVoiceEarnings;

    /// <summary>Voice awaiting sharing-consent confirmation; null when the dialog is closed.</summary>
    private int? _shareConsentVoiceId;

    /// <summary>Reference to the consent confirmation dialog.</summary>
    private ElementReference _shareConsentDialog;

    /// <summary>Deferred open request for the consent dialog, processed after the next render.</summary>
    private bool _openShareConsentDialogOnNextRender;

    /// <summary>True while a share/unlist action is awaiting the server response.</summary>
    private bool _isSharingBusy;

    /// <summary>True when the consent-confirmed share request failed.</summary>
    private bool _showShareError;

    // ---- Unlist confirmation state ---------------------------------------------

    /// <summary>Voice awaiting unlist confirmation; null when the dialog is closed.</summary>
    private int? _unlistConfirmVoiceId;

    /// <summary>Listing awaiting unlist confirmation; null when the dialog is closed.</summary>
    private int? _unlistConfirmListingId;

    /// <summary>Reference to the unlist confirmation dialog.</summary>
    private ElementReference _unlistDialog;

    /// <summary>Deferred open request for the unlist dialog, processed after the next render.</summary>
    private bool _openUnlistDialogOnNextRender;

    /// <summary>True when the unlist request failed.</summary>
    private bool _showUnlistError;

    /// <summary>
    /// Same scheme as StatusLabel for listing statuses: known values are localised and unknown ones
    /// are shown raw.
    /// </summary>
    private string ListingStatusLabel(string status) => status switch
    {
        "Pending" => L["Voice_Listing_Status_Pending"],
        "Listed" => L["Voice_Listing_Status_Listed"],
        "Suspended" => L["Voice_Listing_Status_Suspended"],
        "Rejected" => L["Voice_Listing_Status_Rejected"],
        "Unlisted" => L["Voice_Listing_Status_Unlisted"],
        _ => status,
    };

    /// <summary>
    /// Clears any earlier share error and leaves the actual opening to OnAfterRenderAsync, as the
    /// delete dialog does.
    /// </summary>
    private async Task HandleShareRequestAsync(int voiceId)
    {
        _shareConsentVoiceId = voiceId;
        _showShareError = false;
        _openShareConsentDialogOnNextRender = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Closes the dialog before clearing the id, which would otherwise remove the element that the
    /// close call targets.
    /// </summary>
    private async Task HandleShareConsentCancel()
    {
        await Js.InvokeVoidAsync("garrelorDialog.close", _shareConsentDialog);
        _shareConsentVoiceId = null;
        _showShareError = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Returns at once if no voice is pending. Busy is set and rendered before the call so the
    /// confirm button disables first. A null result counts as a failure: the error shows and the
    /// dialog stays open, and the finally block still clears busy. On success the dialog closes,
    /// the id clears, and listings and earnings are fetched again.
    /// </summary>
    private async Task HandleShareConsentConfirmAsync()
    {
        if (_shareConsentVoiceId is not { } voiceId)
        {
            return;
        }

        _isSharingBusy = true;
        _showShareError = false;
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn;
            var result = await Api.CreateSharedVoiceAsync(
                _shareConsentVoiceId.Value, SharingConsentVersion, _disposalCts.Token);
            if (result is null)
            {
                _showShareError = true;
                return;
            }

            await Js.InvokeVoidAsync("garrelorDialog.close", _shareConsentDialog);
            _shareConsentVoiceId = null;
            _ = AuthState.IsLoggedIn;
            await RefreshSharedVoicesAsync();
        }
        catch (OperationCanceledException)
        {
            // Component disposed mid-flight — safe to swallow.
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "HandleShareConsentConfirmAsync threw — showing error.");
            _showShareError = true;
        }
        finally
        {
            _isSharingBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Both ids are kept until confirm or cancel; the listing id is the one the unlist call uses.
    /// </summary>
    private async Task HandleUnlistRequestAsync(int voiceId, int listingId)
    {
        _unlistConfirmVoiceId = voiceId;
        _unlistConfirmListingId = listingId;
        _showUnlistError = false;
        _openUnlistDialogOnNextRender = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Closes the unlist-confirm dialog without taking the listing down.</summary>
    private async Task HandleUnlistCancel()
    {
        await Js.InvokeVoidAsync("garrelorDialog.close", _unlistDialog);
        _unlistConfirmVoiceId = null;
        _unlistConfirmListingId = null;
        _showUnlistError = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Confirms the unlist and closes the dialog.</summary>
    private async Task HandleUnlistConfirmAsync()
    {
        // Returns when no listing is pending. The dialog is closed and both ids are cleared before
        // the unlist call, using the listing id already copied into a local. The call's return
        // value is not read; any exception other than cancellation is logged and sets
        // _showUnlistError.
        if (_unlistConfirmListingId is not { } listingId)
        {
            return;
        }

        _isSharingBusy = true;
        _showUnlistError = false;
        await InvokeAsync(StateHasChanged);
        try
        {
            await Js.InvokeVoidAsync("garrelorDialog.close", _unlistDialog);
            _unlistConfirmVoiceId = null; // represents "dialog closed" from the user's perspective
            _unlistConfirmListingId = null;

            _ = AuthState.IsLoggedIn;
            await Api.UnlistSharedVoiceAsync(listingId, _disposalCts.Token);

            _ = AuthState.IsLoggedIn;
            await RefreshSharedVoicesAsync();
        }
        catch (OperationCanceledException)
        {
            // Component disposed mid-flight — safe to swallow.
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "HandleUnlistConfirmAsync threw — showing error.");
            _showUnlistError = true;
        }
        finally
        {
            _isSharingBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>Re-fetches the caller's sharing listings and earnings after a successful action.</summary>
    private async Task RefreshSharedVoicesAsync()
    {
        // Replaces the listing map outright, with the same distinct-AuthorVoiceId rule as the
        // first load. Earnings keep their previous value when the fetch returns null.
        _ = AuthState.IsLoggedIn;
        var listings = await Api.GetMySharedVoicesAsync(_disposalCts.Token);
        _sharedVoicesByVoiceId = (listings ?? []).ToDictionary(l => l.AuthorVoiceId);
        _ = AuthState.IsLoggedIn;
        var earnings = await Api.GetSharedVoiceEarningsAsync(_disposalCts.Token);
        _sharedVoiceEarnings = earnings ?? _sharedVoiceEarnings;
        await InvokeAsync(StateHasChanged);
    }

    // ---- Voice Demo (Chunk C.20 — on-demand, owned-and-ready voices only) -----

    /// <summary>
    /// Requests the demo clip for the default ready voice and shows it in an audio player,
    /// or shows an error when no demo URL is returned.
    /// </summary>
    private async Task HandlePlayDemoAsync()
    {
        // Renders synchronously before awaiting, so the spinner replaces the play button at once.
        // A null URL shows the error. Only cancellation is caught here, and the finally block
        // clears the spinner in every case. Once a URL is held, the audio player stays until
        // HandleSetDefaultAsync clears it.
        _ = AuthState.IsLoggedIn;
        _isDemoGenerating = true;
        _showDemoError = false;
        StateHasChanged();

        try
        {
            _ = AuthState.IsLoggedIn;
            _demoUrl = await Api.GetOrCreateVoiceDemoAsync(_disposalCts.Token);
            if (_demoUrl is null)
            {
                _showDemoError = true;
            }
        }
        catch (OperationCanceledException)
        {
            // Component disposed mid-flight — safe to swallow.
        }
        finally
        {
            _isDemoGenerating = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Requests a re-record of the user's main voice. After a successful request the
    /// button is hidden; it only returns if the request is denied.
    /// </summary>
    private async Task HandleRequestReRecordAsync()
    {
        _ = AuthState.IsLoggedIn;
        // A false result leaves the status unchanged, so the request button stays visible.
        var result = await Api.RequestVoiceReRecordAsync(_disposalCts.Token);
        if (result)
        {
            _reRecordStatus = "Requested";
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Decides from the cached economy whether adding may start. For example, MaxVoicesPerUser 3
    /// with CurrentVoiceCount 3 shows the limit message without any call. With FreeVoiceClones 1
    /// and a count of 1, the next voice costs ExtraVoiceCloneCost, so the balance is fetched; a
    /// balance of 40 against a cost of 50, or a null balance, shows the credits gate. A count below
    /// the free allowance skips the balance check.
    /// </summary>
    private async Task HandleAddVoiceClickAsync()
    {
        _ = AuthState.IsLoggedIn;
        var economy = _economy;
        if (economy is null) return;

        // Hard cap check — no economy call needed.
        if (economy.CurrentVoiceCount >= economy.MaxVoicesPerUser)
        {
            _showLimitReached = true;
            _showInsufficientCreditsGate = false;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Pre-check wallet balance when an extra clone will be needed.
        if (economy.CurrentVoiceCount >= economy.FreeVoiceClones)
        {
            _ = AuthState.IsLoggedIn;
            _creditBalance = await Api.GetCreditBalanceAsync(_disposalCts.Token);
            if (_creditBalance is null || _creditBalance.Balance < economy.ExtraVoiceCloneCost)
            {
                _showInsufficientCreditsGate = true;
                _showLimitReached = false;
                await InvokeAsync(StateHasChanged);
                return;
            }
        }

        _showLimitReached = false;
        _showInsufficientCreditsGate = false;
        // Entering the flow clears everything left from an earlier attempt, including the name
        // draft and any name warning, before the form first renders.
        _addingVoice = true;
        ResetRecordingState();
        _newVoiceName = string.Empty;
        _showNameRequired = false;
        // Fresh key per upload attempt; survives network-retry submits within this entry.
        _addVoiceIdempotencyKey = Guid.NewGuid().ToString("N");
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Leaves the add flow and clears its flags. List and economy are refreshed without awaiting,
    /// so the list first shows the data already held and updates when the refresh re-renders.
    /// </summary>
    private void HandleBackToList()
    {
        _addingVoice = false;
        _isRecording = false;
        _currentAddStatus = null;
        _showInsufficientCreditsAfterSubmit = false;
        _showLimitReached = false;
        _showInsufficientCreditsGate = false;
        ResetRecordingState();
        _ = RefreshVoicesAsync();
    }

    /// <summary>
    /// The voice list falls back to empty on a null fetch, while the economy keeps its last
    /// snapshot.
    /// </summary>
    private async Task RefreshVoicesAsync()
    {
        _ = AuthState.IsLoggedIn;
        var voices = await Api.GetAuthorVoicesAsync(_disposalCts.Token);
        _voices = voices ?? [];
        _ = AuthState.IsLoggedIn;
        var economy = await Api.GetVoiceEconomyAsync(_disposalCts.Token);
        _economy = economy ?? _economy;
        await InvokeAsync(StateHasChanged);
    }

    // ---- Recording/upload/add flow handlers (unchanged from v1) ---------------

    private async Task HandleConsentAccept()
    {
        // Set locally before the server call, so the recorder form replaces the consent step as
        // soon as the handler finishes.
        _consentAccepted = true;
        _ = AuthState.IsLoggedIn;
        await Api.AcceptVoiceConsentAsync(ConsentTextVersion);

        // Initialise the browser recorder and discover microphones now that we know the user
        // has accepted the consent. This must happen on first accept (not on every page load).
        try
        {
            _permissionGranted = await Recorder.RequestPermissionAsync();
            Logger.LogInformation("NarrationVoice: consent accepted; mic permission granted={Granted}.", _permissionGranted);
            if (_permissionGranted)
            {
                _devices = await Recorder.ListInputDevicesAsync();
                // The first listed device is preselected. With no devices the id stays null.
                _selectedDeviceId = _devices.FirstOrDefault()?.DeviceId;
                Logger.LogInformation("NarrationVoice: {Count} input device(s) available.", _devices.Count);
            }
            else
            {
                _showPermissionDenied = true;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "NarrationVoice: failed to initialise the recorder after consent.");
            _showStartError = true;
        }
    }

    /// <summary>
    /// A name is required only when adding a voice. All alerts and any earlier verdict are cleared
    /// first, so the form shows only this attempt's errors. Permission is requested here if it was
    /// denied or failed at consent time. _isRecording turns true only after StartAsync returns, so
    /// a start failure leaves the Record button in place with the start error.
    /// </summary>
    private async Task HandleStartRecordingAsync()
    {
        _ = AuthState.IsLoggedIn;
        if (_addingVoice && string.IsNullOrWhiteSpace(_newVoiceName))
        {
            _showNameRequired = true;
            return;
        }

        _showNameRequired = false;
        _showEmptyAudioError = false;
        _showSubmitError = false;
        _showPermissionDenied = false;
        _showStartError = false;
        _submitResult = null;

        try
        {
            if (!_permissionGranted)
            {
                _permissionGranted = await Recorder.RequestPermissionAsync();
            }

            if (!_permissionGranted)
            {
                Logger.LogInformation("NarrationVoice: microphone permission denied — cannot start recording.");
                _showPermissionDenied = true;
                return;
            }

            Logger.LogInformation("NarrationVoice: starting recording (deviceId={DeviceId}).", _selectedDeviceId ?? "(default)");
            await Recorder.StartAsync(_selectedDeviceId);
            _isRecording = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "NarrationVoice: failed to start recording (deviceId={DeviceId}).", _selectedDeviceId ?? "(default)");
            _showStartError = true;
        }
    }

    /// <summary>
    /// The recording flag and level are cleared before stopping, so the page leaves recording mode
    /// even if StopAsync throws. A zero-byte sample ends with the empty-audio alert. Otherwise the
    /// recorder's measured duration, rate, channels, peak and RMS are sent with the audio into
    /// SubmitSampleAsync.
    /// </summary>
    private async Task HandleStopRecordingAsync()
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
            Logger.LogError(ex, "StopAsync threw an unexpected exception.");
            _showSubmitError = true;
            return;
        }

        Logger.LogInformation(
            "NarrationVoice: recording stopped — bytes={Bytes} durationSec={Duration:F1} " +
            "sampleRate={SampleRate} channels={Channels} peakDbfs={Peak:F1} rms={Rms:F1} " +
            "contentType={ContentType}.",
            sample.Audio.Length,
            sample.DurationSeconds,
            sample.SampleRate,
            sample.Channels,
            sample.PeakDbfs,
            sample.Rms,
            sample.ContentType);

        if (sample.Audio.Length == 0)
        {
            Logger.LogWarning("NarrationVoice: recording produced 0 bytes — showing empty-audio error.");
            _showEmptyAudioError = true;
            return;
        }

        var stats = new VoiceSampleStats(
            sample.DurationSeconds,
            sample.SampleRate,
            sample.Channels,
            sample.PeakDbfs,
            sample.Rms);

        await SubmitSampleAsync(sample.Audio, sample.ContentType, stats);
    }

    /// <summary>
    /// Handles the file-picker selection in the upload-first path.
    /// Reads the selected file into a <c>byte[]</c>, then feeds it into the same
    /// <see cref="SubmitSampleAsync"/> flow that recording uses.
    /// </summary>
    private async Task OnUploadSelectedAsync(InputFileChangeEventArgs e)
    {
        _ = AuthState.IsLoggedIn;
        var file = e.File;
        if (file is null) return;

        byte[] audio;
        try
        {
            // Reads the whole file into memory. 52428800 is 50 × 1024 × 1024 bytes; a larger file
            // throws while being read, which lands in the catch and shows the submit error.
            using var ms = new System.IO.MemoryStream();
            await using var stream = file.OpenReadStream(
                maxAllowedSize: 52428800, // 50 MB
                cancellationToken: default);
            await stream.CopyToAsync(ms);
            audio = ms.ToArray();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "NarrationVoice: failed to read uploaded file '{Name}'.", file.Name);
            _showSubmitError = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        if (audio.Length == 0)
        {
            Logger.LogWarning("NarrationVoice: uploaded file '{Name}' produced 0 bytes.", file.Name);
            _showEmptyAudioError = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // A blank type reported by the browser falls back to application/octet-stream.
        var contentType = string.IsNullOrWhiteSpace(file.ContentType)
            ? "application/octet-stream"
            : file.ContentType;

        Logger.LogInformation(
            "NarrationVoice: upload selected — file='{Name}' bytes={Bytes} contentType={ContentType}.",
            file.Name,
            audio.Length,
            contentType);

        // Empty stats — the server will attempt to read the container header and may return
        // Rejected(StatsUnavailable) if it cannot, in which case the user is prompted to record.
        var emptyStats = new VoiceSampleStats(0, 0, 0, 0, 0);
        await SubmitSampleAsync(audio, contentType, emptyStats);
    }

    /// <summary>
    /// Single entry point for recorded and uploaded audio, and a second call while one is running
    /// returns at once. Alerts and any held verdict are cleared and a render is forced, so the
    /// spinner shows before the upload starts. The locale is the two-letter UI language, for
    /// example "fr" under fr-CA. Adding a voice also sends createNew, the trimmed name and the
    /// entry's idempotency key; otherwise those are false or null.
    /// </summary>
    private async Task SubmitSampleAsync(byte[] audio, string contentType, VoiceSampleStats stats)
    {
        if (_isSubmitting)
        {
            return;
        }

        _isSubmitting = true;
        _showEmptyAudioError = false;
        _showSubmitError = false;
        _showInsufficientCreditsAfterSubmit = false;
        _submitResult = null;
        StateHasChanged();

        try
        {
            var locale = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            _ = AuthState.IsLoggedIn;
            var result = await Api.SubmitNarrationRecordingAsync(
                audio,
                contentType,
                ConsentTextVersion,
                locale,
                stats,
                createNew: _addingVoice,
                voiceName: _addingVoice ? _newVoiceName.Trim() : null,
                idempotencyKey: _addingVoice ? _addVoiceIdempotencyKey : null);

            // This return still passes through the finally block, which clears _isSubmitting and
            // re-renders.
            if (result is null)
            {
                // 402 Insufficient_Credits — direct path when wallet is below cost.
                Logger.LogWarning("NarrationVoice: upload returned null — checking for 402 path.");
                _showInsufficientCreditsAfterSubmit = true;
                _showSubmitError = false;
                return;
            }

            _submitResult = result;
            Logger.LogInformation(
                "NarrationVoice: upload result accepted={Accepted} status={Status} reasons={Reasons}.",
                result.Accepted,
                result.Status,
                string.Join(",", result.Reasons));

            // Only an accepted result starts polling. A rejected one stays in _submitResult, where
            // the recorder shows its reasons and a Retry button.
            if (result.Accepted)
            {
                _currentAddStatus = result.Status;
                StartPolling();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "SubmitNarrationRecordingAsync threw an unexpected exception.");
            _showSubmitError = true;
        }
        finally
        {
            _isSubmitting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns the form to how it looked before the submit. Unlike ResetRecordingState it leaves
    /// _isSubmitting alone and keeps the idempotency key, so a resubmit in the same entry reuses
    /// that key.
    /// </summary>
    private void HandleRetry()
    {
        _submitResult = null;
        _currentAddStatus = null;
        _showEmptyAudioError = false;
        _showSubmitError = false;
        _showStartError = false;
        _showPermissionDenied = false;
        _showInsufficientCreditsAfterSubmit = false;
        _lastLevel = null;
    }

    /// <summary>
    /// Clears per-entry submission state so re-entering the Add Voice flow starts from a
    /// clean slate: a previous rejection, a stuck "Submitting", or a quota flag from the
    /// prior attempt would otherwise leak into the new one.
    /// </summary>
    private void ResetRecordingState()
    {
        _submitResult = null;
        _isSubmitting = false;
        _showEmptyAudioError = false;
        _showSubmitError = false;
        _showStartError = false;
        _showPermissionDenied = false;
        _showInsufficientCreditsAfterSubmit = false;
        _lastLevel = null;
        _currentAddStatus = null;
    }

    /// <summary>
    /// The recorder may raise this event outside the renderer's context, so the render is
    /// marshalled through InvokeAsync and not awaited.
    /// </summary>
    private void HandleLevelChanged(RecorderLevel level)
    {
        _lastLevel = level;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Replaced on each StartPolling call; cancelling it ends the current poll loop.
    /// </summary>
    private CancellationTokenSource? _pollingCts;
    /// <summary>
    /// Passed to most of the page's server calls and cancelled in Dispose, so requests still in
    /// flight are cancelled when the page goes away.
    /// </summary>
    private readonly CancellationTokenSource _disposalCts = new();
    /// <summary>
    /// Set by HandleDeleteRequestAsync and used once in OnAfterRenderAsync to open the delete
    /// dialog.
    /// </summary>
    private bool _openDeleteDialogOnNextRender;
    /// <summary>
    /// Threshold for the quiet hint. −40 dBFS sits at about 33% of the level bar, as mapped in
    /// RenderLevelBar.
    /// </summary>
    private const double TooQuietThresholdDbfs = -40.0;

    // ---- Re-record state ------------------------------------------------------

    /// <summary>Status of the main-voice re-record request: "None", "Requested", "Approved" or "Denied".</summary>
    private string _reRecordStatus = "None";

    // ---- Demo state (Chunk C.20 — on-demand voice demo) ----------------------

    /// <summary>The server-bounded demo URL, populated after the first successful request.</summary>
    private string? _demoUrl;

    /// <summary>True while the demo request is awaiting the server response.</summary>
    private bool _isDemoGenerating;

    /// <summary>True when a demo request failed and no URL is available.</summary>
    private bool _showDemoError;

    /// <summary>
    /// Cancels any earlier loop before starting a new one, so only the latest submit is followed.
    /// The loop runs without being awaited.
    /// </summary>
    private void StartPolling()
    {
        _pollingCts?.Cancel();
        _pollingCts = new CancellationTokenSource();
        _ = PollStatusAsync(_pollingCts.Token);
    }

    /// <summary>
    /// Waits 4 seconds before each fetch, so the first check comes 4 seconds after submit. The
    /// voice with the highest Id is taken as the one being added: its status drives the add panel,
    /// and the whole list is replaced. For example, Cloning at 4 s and Ready at 8 s ends the loop
    /// after the second fetch. A null or empty list keeps the loop running, and any other exception
    /// is logged and ends it.
    /// </summary>
    private async Task PollStatusAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(4), ct);
                _ = AuthState.IsLoggedIn;
                var voices = await Api.GetAuthorVoicesAsync(ct);
                if (voices is not null)
                {
                    // Update the in-progress voice status shown in the add card
                    var newest = voices.OrderByDescending(v => v.Id).FirstOrDefault();
                    if (newest is not null)
                    {
                        _currentAddStatus = newest.Status;
                        _voices = voices;
                        await InvokeAsync(StateHasChanged);
                        if (_currentAddStatus is "Ready" or "Failed")
                        {
                            break;
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Expected when the component is disposed or the loop is stopped.
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "PollStatusAsync (add-voice) encountered an unexpected exception.");
        }
    }

    /// <summary>
    /// Unsubscribes the meter first. It then cancels and disposes the shared token so pending calls
    /// stop, and finally cancels and disposes the poll loop's token.
    /// </summary>
    public void Dispose()
    {
        Recorder.LevelChanged -= HandleLevelChanged;
        _disposalCts.Cancel();
        _disposalCts.Dispose();
        _pollingCts?.Cancel();
        _pollingCts?.Dispose();
    }
}
