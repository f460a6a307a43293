/*
 * A developer-only Blazor page, built by hand in BuildRenderTree, lets a user take an audio sample
 * from a file upload or from the native recorder, send it to the API and compare the four
 * processed variants that come back. Both sources write the same three fields (audio bytes,
 * content type, label), so whichever source was used last is the one analyzed. HandleAnalyzeAsync
 * reads those fields, sets _busy to lock the button, clears the old result and stores the returned
 * DTO. Each variant is drawn by RenderVariant, which uses RenderStatRow for its statistics table.
 * Every handler finishes with InvokeAsync(StateHasChanged) so the new state is shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.DeveloperPages;

[Route("/developer/voice-sample-lab")]
public class VoiceSampleLab : ComponentBase
{
    /// <summary>
    /// Bytes of the current sample. Null until a file has been read or a recording stopped. Each
    /// source replaces it wholesale, and HandleAnalyzeAsync refuses to send it when it is null or
    /// empty.
    /// </summary>
    private byte[]? _selectedAudio;
    /// <summary>
    /// MIME type sent with the sample. The upload path falls back to application/octet-stream when
    /// the browser reports a blank type, and HandleAnalyzeAsync applies the same fallback if this
    /// is still null.
    /// </summary>
    private string? _selectedContentType;
    /// <summary>
    /// Text in the "source ready" line: the uploaded file name, or the localized Record text after
    /// a recording.
    /// </summary>
    private string? _selectedSourceLabel;
    /// <summary>
    /// Chooses between the Record and Stop buttons. It is set only after StartAsync returns and
    /// cleared before StopAsync runs, so a failing start or stop leaves the Record button showing.
    /// </summary>
    private bool _isRecording;
    /// <summary>
    /// Caches a granted microphone permission so later recordings skip the request. A denial is not
    /// cached, so the next click on Record asks again.
    /// </summary>
    private bool _permissionGranted;
    /// <summary>
    /// True only while the API request is in flight. It disables the analyze button and swaps its
    /// label for the spinner and "analyzing" text.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Last analysis response. It is cleared at the start of each analysis, so stale variants
    /// disappear while a new request runs.
    /// </summary>
    private VoiceSampleLabResultDto? _result;
    /// <summary>
    /// Single message slot shared by all handlers. The upload, record and analyze handlers clear it
    /// before their own work; stopping a recording does not.
    /// </summary>
    private string? _errorMessage;

    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private INativeVoiceRecorder Recorder { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Sequence numbers here are local to this method. The page body is passed to AuthGate as a
    /// RenderFragment delegate, so BuildPageContent runs only when AuthGate renders its child
    /// content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Developer_VoiceLab_PageTitle"].Value);
            title.AddMarkupContent(3, " — ");
            title.AddContent(4, L["Developer_Title"].Value);
        }));
        builder.CloseComponent();

        // AuthGate receives a policy name and a test id for its denied state, plus the page body
        // as ChildContent.
        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Platform.Developer");
        builder.AddComponentParameter(7, "DeniedTestId", "developer-gate-denied");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers restart at 0 because this fragment has its own frame sequence. Each call
    /// site keeps a fixed number so diffing can match frames between renders. For that reason,
    /// branches that never render together get distinct ranges, such as 54–59 for Record and 60–65
    /// for Stop.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page");
        builder.AddAttribute(2, "data-testid", "developer-voice-sample-lab");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "os-page__header");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-page__back-btn");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/developer")));
        builder.AddAttribute(9, "aria-label", L["Developer_BackToProfile"].Value);
        builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "os-page__header-text");
        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "os-page__title");
        builder.AddContent(15, L["Developer_VoiceLab_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "os-page__subtitle");
        builder.AddContent(18, L["Developer_VoiceLab_Subtitle"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "os-page__content");

        builder.OpenElement(21, "section");
        builder.AddAttribute(22, "class", "os-page__section");
        builder.AddAttribute(23, "aria-labelledby", "voice-lab-source-heading");
        builder.OpenElement(24, "h2");
        builder.AddAttribute(25, "id", "voice-lab-source-heading");
        builder.AddAttribute(26, "class", "os-page__section-heading");
        builder.AddContent(27, L["Developer_VoiceLab_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "developer-form");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "developer-form__field");
        builder.OpenElement(32, "label");
        builder.AddAttribute(33, "class", "os-btn os-btn-outline");
        builder.AddAttribute(34, "data-testid", "voice-lab-upload-label");
        builder.AddContent(35, L["Developer_VoiceLab_Upload"].Value);
        // Placing InputFile inside the label means a click on the styled label opens the file
        // picker. Selecting a file raises OnChange, which runs HandleFileSelectedAsync.
        builder.OpenComponent<InputFile>(36);
        builder.AddComponentParameter(37, "accept", "audio/*");
        builder.AddComponentParameter(38, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelectedAsync));
        builder.AddComponentParameter(39, "data-testid", "voice-lab-upload-input");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Upload is always offered, but the script and record/stop controls render only when the
        // recorder reports it is available.
        if (Recorder.IsAvailable)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "developer-form__field developer-form__script");
            builder.AddAttribute(42, "data-testid", "voice-lab-script");
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "developer-form__script-instructions");
            builder.AddContent(45, L["Developer_VoiceLab_ScriptInstructions"].Value);
            builder.CloseElement();
            builder.OpenElement(46, "p");
            builder.AddAttribute(47, "class", "developer-form__script-label");
            builder.AddContent(48, L["Developer_VoiceLab_ScriptHeading"].Value);
            builder.CloseElement();
            builder.OpenElement(49, "p");
            builder.AddAttribute(50, "class", "developer-form__script-text");
            builder.AddContent(51, L["Developer_VoiceLab_Script"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "developer-form__actions");
            if (!_isRecording)
            {
                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "class", "os-btn os-btn-dark");
                builder.AddAttribute(56, "type", "button");
                builder.AddAttribute(57, "data-testid", "voice-lab-record");
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStartRecordingAsync));
                builder.AddContent(59, L["Developer_VoiceLab_Record"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(60, "button");
                builder.AddAttribute(61, "class", "os-btn os-btn-danger");
                builder.AddAttribute(62, "type", "button");
                builder.AddAttribute(63, "data-testid", "voice-lab-stop");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleStopRecordingAsync));
                builder.AddContent(65, L["Developer_VoiceLab_Stop"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Shows the label, or the content type when there is no label, followed by the byte count.
        // For example: "sample.wav — 48000 bytes".
        if (_selectedAudio != null)
        {
            builder.OpenElement(66, "p");
            builder.AddAttribute(67, "class", "developer-form__result developer-form__result--ok");
            builder.AddAttribute(68, "data-testid", "voice-lab-source-ready");
            builder.AddContent(69, _selectedSourceLabel ?? _selectedContentType);
            builder.AddMarkupContent(70, " — ");
            builder.AddContent(71, _selectedAudio.Length);
            builder.AddMarkupContent(72, " bytes");
            builder.CloseElement();
        }

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "developer-form__actions");
        builder.OpenElement(75, "button");
        builder.AddAttribute(76, "class", "os-btn os-btn-primary");
        builder.AddAttribute(77, "type", "button");
        builder.AddAttribute(78, "data-testid", "voice-lab-analyze");
        // Bound to _busy. Blazor drops the disabled attribute entirely when the value is false.
        builder.AddAttribute(79, "disabled", _busy);
        builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAnalyzeAsync));
        if (_busy)
        {
            builder.AddMarkupContent(81, "<span class=\"btn-spinner\" aria-hidden=\"true\"></span>");
            builder.OpenElement(82, "span");
            builder.AddContent(83, L["Developer_VoiceLab_Analyzing"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(84, "span");
            builder.AddContent(85, L["Developer_VoiceLab_Analyze"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (_errorMessage != null)
        {
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "developer-form__result developer-form__result--error");
            builder.AddAttribute(88, "data-testid", "voice-lab-error");
            builder.AddAttribute(89, "role", "status");
            builder.AddContent(90, _errorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Results render only after a non-null response. The heading reuses the Analyze text.
        if (_result != null)
        {
            builder.OpenElement(91, "section");
            builder.AddAttribute(92, "class", "os-page__section");
            builder.AddAttribute(93, "aria-labelledby", "voice-lab-results-heading");
            builder.AddAttribute(94, "data-testid", "voice-lab-results");
            builder.OpenElement(95, "h2");
            builder.AddAttribute(96, "id", "voice-lab-results-heading");
            builder.AddAttribute(97, "class", "os-page__section-heading");
            builder.AddContent(98, L["Developer_VoiceLab_Analyze"].Value);
            builder.CloseElement();

            var original = _result.Original;
            // Each RenderVariant call is wrapped in its own region so its internal sequence
            // numbers 0–24 do not collide across the four calls. The statistics are formatted with
            // "F1" under the current culture, so -3.456 becomes "-3.5", or "-3,5" in cultures that
            // use a comma.
            builder.OpenRegion(99);
            RenderVariant(builder, "original", "Developer_VoiceLab_Original", original.ContentType, original.AudioBase64,
                original.DurationSeconds.ToString("F1"), original.PeakDbfs.ToString("F1"), original.RmsDbfs.ToString("F1"),
                original.NoiseFloorDbfs.ToString("F1"), original.SnrDb.ToString("F1"), original.Error);
            builder.CloseRegion();

            var ffmpeg = _result.FfmpegDenoised;
            builder.OpenRegion(100);
            RenderVariant(builder, "ffmpeg", "Developer_VoiceLab_FfmpegDenoised", ffmpeg.ContentType, ffmpeg.AudioBase64,
                ffmpeg.DurationSeconds.ToString("F1"), ffmpeg.PeakDbfs.ToString("F1"), ffmpeg.RmsDbfs.ToString("F1"),
                ffmpeg.NoiseFloorDbfs.ToString("F1"), ffmpeg.SnrDb.ToString("F1"), ffmpeg.Error);
            builder.CloseRegion();

            var isolated = _result.ElevenLabsIsolated;
            builder.OpenRegion(101);
            RenderVariant(builder, "isolated", "Developer_VoiceLab_ElevenLabsIsolated", isolated.ContentType, isolated.AudioBase64,
                isolated.DurationSeconds.ToString("F1"), isolated.PeakDbfs.ToString("F1"), isolated.RmsDbfs.ToString("F1"),
                isolated.NoiseFloorDbfs.ToString("F1"), isolated.SnrDb.ToString("F1"), isolated.Error);
            builder.CloseRegion();

            var chained = _result.ChainedDenoiseIsolated;
            builder.OpenRegion(102);
            RenderVariant(builder, "chained", "Developer_VoiceLab_ChainedDenoiseIsolated", chained.ContentType, chained.AudioBase64,
                chained.DurationSeconds.ToString("F1"), chained.PeakDbfs.ToString("F1"), chained.RmsDbfs.ToString("F1"),
                chained.NoiseFloorDbfs.ToString("F1"), chained.SnrDb.ToString("F1"), chained.Error);
            builder.CloseRegion();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Takes already formatted statistic strings. A variant that carries an error still shows its
    /// heading and table; the error paragraph is added below them.
    /// </summary>
    private void RenderVariant(RenderTreeBuilder builder, string key, string headingKey, string? contentType, string? audioBase64,
        string duration, string peak, string rms, string noiseFloor, string snr, string? error)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "voice-lab__variant");
        builder.AddAttribute(2, "data-testid", $"voice-lab-variant-{key}");
        builder.OpenElement(3, "h3");
        builder.AddContent(4, L[headingKey].Value);
        builder.CloseElement();

        // The player is added only when both the base64 payload and the content type are present.
        if (audioBase64 != null && contentType != null)
        {
            builder.OpenElement(5, "audio");
            builder.AddAttribute(6, "controls");
            // Builds an inline data URI such as "data:audio/wav;base64,AAAA…", so the browser
            // plays the returned audio without another request.
            builder.AddAttribute(7, "src", "data:" + contentType + ";base64," + audioBase64);
            builder.AddAttribute(8, "data-testid", $"voice-lab-player-{key}");
            builder.CloseElement();
        }

        builder.OpenElement(9, "table");
        builder.AddAttribute(10, "class", "developer-claims");
        builder.AddAttribute(11, "data-testid", $"voice-lab-stats-{key}");
        builder.OpenElement(12, "tbody");
        // Regions again isolate the sequence numbers of each RenderStatRow call, which reuse 0–4.
        builder.OpenRegion(13);
        RenderStatRow(builder, "Developer_VoiceLab_Duration", duration);
        builder.CloseRegion();
        builder.OpenRegion(14);
        RenderStatRow(builder, "Developer_VoiceLab_Peak", peak);
        builder.CloseRegion();
        builder.OpenRegion(15);
        RenderStatRow(builder, "Developer_VoiceLab_Rms", rms);
        builder.CloseRegion();
        builder.OpenRegion(16);
        RenderStatRow(builder, "Developer_VoiceLab_NoiseFloor", noiseFloor);
        builder.CloseRegion();
        builder.OpenRegion(17);
        RenderStatRow(builder, "Developer_VoiceLab_Snr", snr);
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseElement();

        // Whitespace-only error text is treated as no error.
        if (!string.IsNullOrWhiteSpace(error))
        {
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "developer-form__result developer-form__result--error");
            builder.AddAttribute(20, "role", "alert");
            builder.AddAttribute(21, "data-testid", $"voice-lab-error-{key}");
            builder.AddContent(22, L["Developer_VoiceLab_Error"].Value);
            builder.AddContent(23, ": ");
            builder.AddContent(24, error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Emits one table row: the localized label in a th cell and the value in a td cell.
    /// </summary>
    private void RenderStatRow(RenderTreeBuilder builder, string labelKey, string value)
    {
        builder.OpenElement(0, "tr");
        builder.OpenElement(1, "th");
        builder.AddContent(2, L[labelKey].Value);
        builder.CloseElement();
        builder.OpenElement(3, "td");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Reads the whole file into memory before storing it. The stream is capped at 50 × 1024 × 1024
    /// = 52,428,800 bytes, and the read fails with an exception when the file is larger. The fields
    /// are assigned only after the copy succeeds, so a failed read keeps the previous sample and
    /// shows the exception message.
    /// </summary>
    private async Task HandleFileSelectedAsync(InputFileChangeEventArgs e)
    {
        _ = AuthState.IsLoggedIn;
        var file = e.File;
        // Returns without clearing the error or re-rendering when no file is supplied.
        if (file is null) return;

        _errorMessage = null;
        try
        {
            using var ms = new MemoryStream();
            await using var stream = file.OpenReadStream(maxAllowedSize: 50L * 1024 * 1024);
            await stream.CopyToAsync(ms);
            _selectedAudio = ms.ToArray();
            _selectedContentType = string.IsNullOrWhiteSpace(file.ContentType) ? "application/octet-stream" : file.ContentType;
            _selectedSourceLabel = file.Name;
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Permission is requested only if it has not already been granted. After a denial, the
    /// localized message is set and the method returns, but the finally block still re-renders. If
    /// StartAsync throws, _isRecording stays false and the Record button remains.
    /// </summary>
    private async Task HandleStartRecordingAsync()
    {
        _ = AuthState.IsLoggedIn;

        _errorMessage = null;
        try
        {
            if (!_permissionGranted)
            {
                _permissionGranted = await Recorder.RequestPermissionAsync();
            }
            if (!_permissionGranted)
            {
                // The LocalizedString converts implicitly to its string value.
                _errorMessage = L["Developer_VoiceLab_PermissionDenied"];
                return;
            }

            await Recorder.StartAsync();
            _isRecording = true;
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// _isRecording is cleared before awaiting StopAsync, so the Record button comes back even if
    /// stopping throws. A successful stop replaces any uploaded sample.
    /// </summary>
    private async Task HandleStopRecordingAsync()
    {
        _ = AuthState.IsLoggedIn;

        _isRecording = false;
        try
        {
            var sample = await Recorder.StopAsync();
            _selectedAudio = sample.Audio;
            _selectedContentType = sample.ContentType;
            // The label becomes the localized Record text, because a recording has no file name.
            _selectedSourceLabel = L["Developer_VoiceLab_Record"];
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Validates the sample, marks the page busy, sends the request, then records either the result
    /// or a failure message. _busy is reset in the finally block, so any exception still re-enables
    /// the button.
    /// </summary>
    private async Task HandleAnalyzeAsync()
    {
        _ = AuthState.IsLoggedIn;

        // Without a usable sample, only the "no sample" message is shown. _busy and _result are
        // left unchanged.
        if (_selectedAudio is null || _selectedAudio.Length == 0)
        {
            _errorMessage = L["Developer_VoiceLab_NoSample"];
            await InvokeAsync(StateHasChanged);
            return;
        }

        _busy = true;
        _errorMessage = null;
        _result = null;
        // Re-renders before the request is awaited, so the disabled button, the spinner and the
        // cleared results appear while the call is pending.
        await InvokeAsync(StateHasChanged);

        try
        {
            _ = AuthState.IsLoggedIn;
            // The content type falls back to application/octet-stream if no source set one.
            var result = await ApiClient.PostVoiceSampleLabAsync(_selectedAudio, _selectedContentType ?? "application/octet-stream");
            _result = result;
            // A null response has no exception to report, so the localized "request failed"
            // message is used instead.
            if (_result is null)
            {
                _errorMessage = L["Developer_VoiceLab_RequestFailed"];
            }
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
