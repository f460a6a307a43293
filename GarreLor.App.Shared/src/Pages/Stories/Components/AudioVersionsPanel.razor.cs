/*
 * Renders a hand-built Blazor render tree: a panel that lists a story's narration audio versions
 * and lets the user activate, delete or create one. OnInitializedAsync loads the versions and,
 * when credits are on, the credit balance. BuildRenderTree draws only from that cached state. Each
 * event handler changes fields, calls the API client and re-renders through
 * InvokeAsync(StateHasChanged). The create picker, the row busy guard and the delete dialog keep
 * separate flags, and the dialog is opened through JS interop only after a render has put it in
 * the DOM. One CancellationTokenSource, shared by every API call, is cancelled on Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.Domain.Entities;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Credits;

namespace GarreLor.App.Shared.Pages.Stories.Components;
/// <summary>
/// Manages the extra narration audio versions of a story.
/// Renders the story's narration versions with a status badge, Set-active and Delete actions,
/// and an inline "create another" picker (TTS provider + voice, credit cost line and a per-open
/// idempotency key). Renders nothing unless <see cref="IFeatureFlags.AudioExtraVersionsEnabled"/>
/// is on, the user is logged in and the story has at least one version. When an activate, create
/// or delete call succeeds the version list is reloaded from the API.
/// </summary>
public class AudioVersionsPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Only formatted into the cost line; it is not part of the create request.
    /// </summary>
    private const int ExtraVersionCost = 50;

    /// <summary>
    /// Keys every API call here: version list, create, activate and delete.
    /// </summary>
    [Parameter] public int StoryId { get; set; }
    /// <summary>
    /// Passed to the voice catalogue request and shown in the no-voices hint.
    /// </summary>
    [Parameter] public string Language { get; set; } = "en";

    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IFeatureFlags FeatureFlags { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private ILogger<AudioVersionsPanel> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<AudioVersionsResource> Localizer { get; set; } = default!;

    /// <summary>
    /// Starts empty, so renders before the first fetch finishes output nothing. Each reload
    /// replaces it whole, and a cancelled fetch keeps the previous list.
    /// </summary>
    private IReadOnlyList<AudioVersionDto> _versions = Array.Empty<AudioVersionDto>();
    private IReadOnlyList<VoiceDto> _voices = Array.Empty<VoiceDto>();
    /// <summary>
    /// Null until a balance response arrives; the cost line shows 0 while it is null.
    /// </summary>
    private long? _balance;

    /// <summary>
    /// One source for the component's whole lifetime; every API call takes its token, and Dispose
    /// cancels it.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    // State of the inline "create another" picker.
    private bool _creating;
    /// <summary>
    /// True while the voice catalogue is being fetched; the picker then shows a loading hint
    /// instead of the list.
    /// </summary>
    private bool _loadingVoices;
    /// <summary>
    /// ShortName of the chosen voice. Null or empty keeps Submit disabled and makes
    /// CreateVersionAsync return at once.
    /// </summary>
    private string? _selectedVoice;
    private StoryAudioProvider _selectedProvider = StoryAudioProvider.AzureTts;
    /// <summary>
    /// Sent as the request's Model: null for AzureTts, ElevenLabsStandardModel for ElevenLabs, set
    /// by SelectProviderAsync.
    /// </summary>
    private string? _selectedModel;
    /// <summary>
    /// True while a create request is in flight. It disables Cancel and Submit and makes repeat
    /// calls to CreateVersionAsync return early.
    /// </summary>
    private bool _submitting;
    private bool _createError;
    private bool _insufficientCredits;
    /// <summary>
    /// Null between picker sessions and after every finished attempt. CreateVersionAsync mints one
    /// whenever it finds none.
    /// </summary>
    private string? _idempotencyKey;

    // Row-level (Set active / Delete) busy guard: one mutation in flight at a time.
    private bool _busy;
    /// <summary>
    /// AudioId waiting for confirmation. While it has a value the dialog is part of the render
    /// tree.
    /// </summary>
    private int? _deleteConfirmAudioId;

    // Native <dialog> element reference for Delete confirmation.
    // The dialog only exists in the DOM while a delete is pending, so there's no
    // element to capture on first render — the show call has to wait until
    // OnAfterRenderAsync's next pass after the flag flips true, which is what
    // _openDeleteDialogOnNextRender drives.
    private ElementReference _deleteDialog;
    /// <summary>
    /// Set by RequestDeleteAsync and consumed exactly once by the next OnAfterRenderAsync.
    /// </summary>
    private bool _openDeleteDialogOnNextRender;

    /// <summary>
    /// Sequence numbers are hard-coded per call site so Blazor's diff can match frames across
    /// renders. Each helper uses its own range (0–21, 100–136, 200–269, 300–314, 400–420), and a
    /// helper called in a loop reuses its range for every item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Because _versions starts empty, the render that happens before OnInitializedAsync's
        // fetch completes produces nothing.
        if (!FeatureFlags.AudioExtraVersionsEnabled || !AuthState.IsLoggedIn || _versions.Count == 0) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "audio-versions-panel");
        builder.AddAttribute(2, "data-testid", "audio-versions-panel");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "audio-versions-panel__header");
        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "class", "audio-versions-panel__heading");
        builder.AddContent(7, Localizer["Heading"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "audio-versions-panel__subtitle");
        builder.AddContent(10, Localizer["Subtitle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "ul");
        builder.AddAttribute(12, "class", "audio-versions-panel__list");
        builder.AddAttribute(13, "data-testid", "audio-versions-list");
        foreach (var version in _versions)
        {
            RenderVersionRow(builder, version);
        }
        builder.CloseElement();

        // The toggle button and the picker never appear together; opening the picker replaces the
        // button.
        if (!_creating)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "audio-versions-panel__actions");
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "os-btn os-btn-secondary");
            builder.AddAttribute(19, "data-testid", "audio-version-create-toggle");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateAsync));
            builder.AddContent(21, Localizer["CreateAnother"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            RenderCreateSection(builder);
        }
        builder.CloseElement();

        // Emitted after the section closes, as its sibling, and only while a delete is pending, so
        // the dialog element exists only during that window.
        if (_deleteConfirmAudioId.HasValue)
        {
            RenderDeleteDialog(builder);
        }
    }

    /// <summary>
    /// Left side shows the version label, voice name and creation time converted to local time. The
    /// aside shows the status badge, then either the Active badge or the row actions.
    /// </summary>
    private void RenderVersionRow(RenderTreeBuilder builder, AudioVersionDto version)
    {
        builder.OpenElement(100, "li");
        builder.AddAttribute(101, "class", "audio-versions-panel__item");
        builder.AddAttribute(102, "data-testid", "audio-version-row");

        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "audio-versions-panel__item-main");
        builder.OpenElement(105, "span");
        builder.AddAttribute(106, "class", "audio-versions-panel__version-label");
        builder.AddContent(107, string.Format(Localizer["VersionLabel"].Value, version.Version));
        builder.CloseElement();
        builder.OpenElement(108, "span");
        builder.AddAttribute(109, "class", "audio-versions-panel__voice");
        builder.AddContent(110, version.VoiceName);
        builder.CloseElement();
        builder.OpenElement(111, "span");
        builder.AddAttribute(112, "class", "audio-versions-panel__created");
        builder.AddContent(113, string.Format(Localizer["CreatedLabel"].Value, version.CreatedUtc.ToLocalTime()));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "audio-versions-panel__item-aside");
        builder.OpenElement(116, "span");
        // The modifier class is the lower-cased enum name; for example Ready gives
        // audio-versions-panel__status--ready.
        builder.AddAttribute(117, "class", "audio-versions-panel__status audio-versions-panel__status--" + version.Status.ToString().ToLowerInvariant());
        builder.AddContent(118, StatusLabel(version.Status));
        builder.CloseElement();
        if (version.IsActive)
        {
            builder.OpenElement(119, "span");
            builder.AddAttribute(120, "class", "audio-versions-panel__active-badge");
            builder.AddAttribute(121, "data-testid", "audio-version-active-badge");
            builder.AddContent(122, Localizer["ActiveBadge"].Value);
            builder.CloseElement();
        }
        else
        {
            // Only an inactive version in Ready status can be activated; Pending, Generating and
            // Failed rows get no Set active button.
            if (version.Status == StoryAudioStatus.Ready)
            {
                builder.OpenElement(123, "button");
                builder.AddAttribute(124, "type", "button");
                builder.AddAttribute(125, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(126, "data-testid", "audio-version-set-active-" + version.AudioId.ToString());
                // Disabled while any row mutation is running, so a second activate or delete can't
                // start from another row.
                builder.AddAttribute(127, "disabled", _busy);
                // The lambda captures this row's version, so each button targets its own AudioId.
                builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActiveAsync(version.AudioId)));
                builder.AddContent(129, Localizer["SetActive"].Value);
                builder.CloseElement();
            }
            // Delete appears only on inactive rows and only when more than one version exists, so
            // neither the active version nor a sole version can be deleted here.
            if (_versions.Count > 1)
            {
                builder.OpenElement(130, "button");
                builder.AddAttribute(131, "type", "button");
                builder.AddAttribute(132, "class", "os-btn os-btn-danger os-btn-sm");
                builder.AddAttribute(133, "data-testid", "audio-version-delete-" + version.AudioId.ToString());
                builder.AddAttribute(134, "disabled", _busy);
                builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestDeleteAsync(version.AudioId)));
                builder.AddContent(136, Localizer["Delete"].Value);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the open picker in order: cost line, credit gate, error line, provider tabs, voice
    /// list, then Cancel and Submit.
    /// </summary>
    private void RenderCreateSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "audio-versions-panel__create");
        builder.AddAttribute(202, "data-testid", "audio-version-create-section");

        if (FeatureFlags.CreditsEnabled)
        {
            builder.OpenElement(203, "p");
            builder.AddAttribute(204, "class", "audio-versions-panel__cost-line");
            builder.AddAttribute(205, "data-testid", "audio-version-cost-line");
            // With a balance of 120 the format receives (50, 120). Before the balance loads, or
            // when it came back null, the second value is 0.
            builder.AddContent(206, string.Format(Localizer["CostLine"].Value, ExtraVersionCost, _balance.GetValueOrDefault()));
            builder.CloseElement();
        }

        // Set after a 402 from create: the picker stays open with a link to /wallet.
        if (_insufficientCredits)
        {
            builder.OpenElement(207, "div");
            builder.AddAttribute(208, "class", "audio-versions-panel__credits-gate");
            builder.AddAttribute(209, "role", "alert");
            builder.OpenElement(210, "p");
            builder.AddAttribute(211, "class", "audio-versions-panel__error");
            builder.AddContent(212, Localizer["InsufficientCredits"].Value);
            builder.CloseElement();
            builder.OpenElement(213, "a");
            builder.AddAttribute(214, "class", "os-btn os-btn-primary os-btn-sm");
            builder.AddAttribute(215, "href", "/wallet");
            builder.AddAttribute(216, "data-testid", "audio-version-topup-link");
            builder.AddContent(217, Localizer["TopUp"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_createError)
        {
            builder.OpenElement(218, "p");
            builder.AddAttribute(219, "class", "audio-versions-panel__error");
            builder.AddAttribute(220, "role", "alert");
            builder.AddContent(221, Localizer["CreateError"].Value);
            builder.CloseElement();
        }

        // Tabs appear only when the ElevenLabs flag is on; otherwise the provider stays at
        // AzureTts because OpenCreateAsync resets it.
        if (FeatureFlags.ElevenLabsAudioEnabled)
        {
            var azureActive = _selectedProvider == StoryAudioProvider.AzureTts;
            var elevenLabsActive = _selectedProvider == StoryAudioProvider.ElevenLabs;

            builder.OpenElement(222, "div");
            builder.AddAttribute(223, "class", "audio-versions-panel__provider-tabs");
            builder.AddAttribute(224, "role", "tablist");

            builder.OpenElement(225, "button");
            builder.AddAttribute(226, "type", "button");
            builder.AddAttribute(227, "role", "tab");
            builder.AddAttribute(228, "class", "audio-versions-panel__provider-tab " + (azureActive ? "is-active" : ""));
            builder.AddAttribute(229, "aria-selected", azureActive ? "true" : "false");
            builder.AddAttribute(230, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectProviderAsync(StoryAudioProvider.AzureTts)));
            builder.AddContent(231, Localizer["Provider_Azure"].Value);
            builder.CloseElement();

            builder.OpenElement(232, "button");
            builder.AddAttribute(233, "type", "button");
            builder.AddAttribute(234, "role", "tab");
            builder.AddAttribute(235, "class", "audio-versions-panel__provider-tab " + (elevenLabsActive ? "is-active" : ""));
            builder.AddAttribute(236, "aria-selected", elevenLabsActive ? "true" : "false");
            builder.AddAttribute(237, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectProviderAsync(StoryAudioProvider.ElevenLabs)));
            builder.AddContent(238, Localizer["Provider_ElevenLabs"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(239, "div");
        builder.AddAttribute(240, "class", "audio-versions-panel__voice-picker");
        builder.OpenElement(241, "span");
        builder.AddAttribute(242, "class", "audio-versions-panel__voice-picker-label");
        builder.AddContent(243, Localizer["SelectVoice"].Value);
        builder.CloseElement();
        // Three states: loading hint while fetching, a hint naming Language when the catalogue is
        // empty, otherwise the voice list.
        if (_loadingVoices)
        {
            builder.OpenElement(244, "p");
            builder.AddAttribute(245, "class", "audio-versions-panel__hint");
            builder.AddContent(246, Localizer["LoadingVoices"].Value);
            builder.CloseElement();
        }
        else if (_voices.Count == 0)
        {
            builder.OpenElement(247, "p");
            builder.AddAttribute(248, "class", "audio-versions-panel__hint");
            builder.AddContent(249, string.Format(Localizer["NoVoices"].Value, Language));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(250, "ul");
            builder.AddAttribute(251, "class", "audio-versions-panel__voice-list");
            foreach (var voice in _voices)
            {
                RenderVoiceRow(builder, voice);
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(252, "div");
        builder.AddAttribute(253, "class", "audio-versions-panel__create-actions");
        builder.OpenElement(254, "button");
        builder.AddAttribute(255, "type", "button");
        builder.AddAttribute(256, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(257, "data-testid", "audio-version-cancel");
        builder.AddAttribute(258, "disabled", _submitting);
        builder.AddAttribute(259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelCreate));
        builder.AddContent(260, Localizer["Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(261, "button");
        builder.AddAttribute(262, "type", "button");
        builder.AddAttribute(263, "class", "os-btn os-btn-primary os-btn-sm");
        builder.AddAttribute(264, "data-testid", "audio-version-submit");
        // Matches the guard at the top of CreateVersionAsync: no submit while one is running or
        // before a voice is chosen.
        builder.AddAttribute(265, "disabled", _submitting || string.IsNullOrEmpty(_selectedVoice));
        builder.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateVersionAsync));
        if (_submitting)
        {
            builder.AddMarkupContent(267, "<span class=\"btn-spinner\" aria-hidden=\"true\"></span>");
            builder.AddContent(268, Localizer["Submitting"].Value);
        }
        else
        {
            builder.AddContent(269, Localizer["Submit"].Value);
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Row click and radio change both call SelectVoice, so clicking anywhere on the row selects
    /// the voice. The shared name groups the radios, and checked follows _selectedVoice.
    /// </summary>
    private void RenderVoiceRow(RenderTreeBuilder builder, VoiceDto voice)
    {
        var selected = _selectedVoice == voice.ShortName;

        builder.OpenElement(300, "li");
        builder.AddAttribute(301, "class", "audio-versions-panel__voice-row " + (selected ? "is-selected" : ""));
        builder.AddAttribute(302, "data-testid", "audio-version-voice-" + voice.ShortName);
        builder.AddAttribute(303, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectVoice(voice.ShortName)));
        builder.OpenElement(304, "input");
        builder.AddAttribute(305, "type", "radio");
        builder.AddAttribute(306, "name", "audio-version-voice");
        builder.AddAttribute(307, "checked", selected);
        builder.AddAttribute(308, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SelectVoice(voice.ShortName)));
        builder.CloseElement();
        builder.OpenElement(309, "span");
        builder.AddAttribute(310, "class", "audio-versions-panel__voice-name");
        builder.AddContent(311, voice.DisplayName);
        builder.CloseElement();
        builder.OpenElement(312, "span");
        builder.AddAttribute(313, "class", "audio-versions-panel__voice-locale");
        builder.AddContent(314, voice.Locale);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The reference capture stores the dialog element in _deleteDialog, which OnAfterRenderAsync,
    /// CancelDeleteAsync and ConfirmDeleteAsync pass to JS. Its buttons are not tied to _busy.
    /// </summary>
    private void RenderDeleteDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(400, "dialog");
        builder.AddAttribute(401, "class", "audio-versions-panel__delete-dialog");
        builder.AddAttribute(402, "data-testid", "audio-version-delete-dialog");
        builder.AddElementReferenceCapture(403, element => _deleteDialog = element);
        builder.OpenElement(404, "p");
        builder.AddAttribute(405, "class", "audio-versions-panel__delete-dialog-msg");
        builder.AddContent(406, Localizer["DeleteConfirm"].Value);
        builder.CloseElement();
        builder.OpenElement(407, "div");
        builder.AddAttribute(408, "class", "audio-versions-panel__delete-dialog-actions");
        builder.OpenElement(409, "button");
        builder.AddAttribute(410, "type", "button");
        builder.AddAttribute(411, "class", "os-btn os-btn-ghost os-btn-sm");
        builder.AddAttribute(412, "data-testid", "audio-version-delete-cancel");
        builder.AddAttribute(413, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteAsync));
        builder.AddContent(414, Localizer["Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(415, "button");
        builder.AddAttribute(416, "type", "button");
        builder.AddAttribute(417, "class", "os-btn os-btn-danger os-btn-sm");
        builder.AddAttribute(418, "data-testid", "audio-version-delete-confirm");
        builder.AddAttribute(419, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteAsync));
        builder.AddContent(420, Localizer["Delete"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Skips all loading under the same flag and login conditions that gate rendering. Versions
        // are fetched before the balance.
        if (!FeatureFlags.AudioExtraVersionsEnabled || !AuthState.IsLoggedIn) return;
        await ReloadVersionsAsync();
        if (FeatureFlags.CreditsEnabled)
        {
            var user = AuthState.IsLoggedIn;
            try
            {
                var balance = await ApiClient.GetCreditBalanceAsync(_cts.Token);
                // A null response leaves _balance null, and the cost line then shows 0.
                _balance = balance?.Balance;
            }
            catch (OperationCanceledException) { /* navigation / dispose mid-fetch — swallow */ }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag is cleared before the JS call, so a render that happens during the await does
        // not show the dialog a second time.
        if (_openDeleteDialogOnNextRender)
        {
            _openDeleteDialogOnNextRender = false;
            await Js.InvokeVoidAsync("garrelorDialog.show", _deleteDialog);
        }
    }

    /// <summary>
    /// Replaces the list on success. On cancellation the old list stays, and other exceptions reach
    /// the caller.
    /// </summary>
    private async Task ReloadVersionsAsync()
    {
        var user = AuthState.IsLoggedIn;
        try
        {
            _versions = await ApiClient.GetAudioVersionsAsync(StoryId, _cts.Token);
        }
        catch (OperationCanceledException) { /* navigation / dispose mid-fetch — swallow */ }
    }

    /// <summary>
    /// LocalizedString converts implicitly to string. Any status outside the four known ones falls
    /// back to its enum name.
    /// </summary>
    private string StatusLabel(StoryAudioStatus status) => status switch
    {
        StoryAudioStatus.Pending => Localizer["Status_Pending"],
        StoryAudioStatus.Generating => Localizer["Status_Generating"],
        StoryAudioStatus.Ready => Localizer["Status_Ready"],
        StoryAudioStatus.Failed => Localizer["Status_Failed"],
        _ => status.ToString(),
    };

    // ── Create-another picker ────────────────────────────────────────

    private async Task OpenCreateAsync()
    {
        // Resets every picker field, so each opening starts on AzureTts with no voice, no model
        // and no errors, then loads the AzureTts catalogue.
        _creating = true;
        _createError = false;
        _insufficientCredits = false;
        _selectedVoice = null;
        _selectedProvider = StoryAudioProvider.AzureTts;
        _selectedModel = null;
        // Fresh idempotency key per open → exactly one charge however many times Submit is tapped.
        _idempotencyKey = Guid.NewGuid().ToString("N");
        await LoadVoicesAsync();
    }

    /// <summary>
    /// Leaves provider and model as they are; OpenCreateAsync resets them on the next open and
    /// mints a new key.
    /// </summary>
    private void CancelCreate()
    {
        _creating = false;
        _createError = false;
        _insufficientCredits = false;
        _selectedVoice = null;
        _idempotencyKey = null;
    }

    /// <summary>
    /// Switch the create-flow's TTS provider (Azure default, ElevenLabs standard). The voice
    /// catalogue and the create request's <c>Model</c> are both keyed off
    /// <see cref="_selectedProvider"/> — so a provider change reloads the catalogue and clears the
    /// (now possibly invalid) selected voice. No-op if the provider is already active so toggling
    /// the same tab twice doesn't re-fetch the catalogue.
    /// </summary>
    private async Task SelectProviderAsync(StoryAudioProvider provider)
    {
        if (_selectedProvider == provider) return;
        _selectedProvider = provider;
        _selectedVoice = null;
        // ElevenLabs versions use the standard model; Azure sends no model.
        _selectedModel = provider == StoryAudioProvider.ElevenLabs ? ElevenLabsStandardModel : null;
        // The catalogue is keyed on the provider, so it is fetched again for the new one.
        await LoadVoicesAsync();
    }

    // Standard ElevenLabs model requested for new versions; no per-model choice in the UI.
    private const string ElevenLabsStandardModel = "eleven_multilingual_v2";

    private async Task LoadVoicesAsync()
    {
        // The render before the fetch shows the loading hint, and the one in finally restores the
        // list even if the fetch throws.
        _loadingVoices = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var user = AuthState.IsLoggedIn;
            // Azure is the catalogue default, so only ElevenLabs is requested by name.
            var provider = _selectedProvider == StoryAudioProvider.ElevenLabs ? "elevenlabs" : null;
            // On cancellation _voices keeps the previous catalogue. Other exceptions pass to the
            // caller after finally runs.
            _voices = await ApiClient.GetVoicesAsync(Language, provider, _cts.Token);
        }
        catch (OperationCanceledException) { /* navigation / dispose mid-fetch — swallow */ }
        finally
        {
            _loadingVoices = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Only records the choice. Blazor re-renders after the event handler, which updates the radio
    /// state, the is-selected class and Submit's disabled state.
    /// </summary>
    private void SelectVoice(string shortName) => _selectedVoice = shortName;

    /// <summary>
    /// Trace: opening mints key K1; a 402 clears it and shows the gate; the next Submit mints K2;
    /// success clears K2, closes the picker, reloads versions and refreshes the balance. Every
    /// failure path also clears the key.
    /// </summary>
    private async Task CreateVersionAsync()
    {
        if (_submitting || string.IsNullOrEmpty(_selectedVoice)) return;
        _submitting = true;
        _createError = false;
        _insufficientCredits = false;
        // Renders before the await so the spinner and disabled buttons show while the request
        // runs.
        await InvokeAsync(StateHasChanged);
        try
        {
            var user = AuthState.IsLoggedIn;
            // A failed attempt clears the key, so the next submit mints a fresh one here.
            _idempotencyKey ??= Guid.NewGuid().ToString("N");
            var request = new CreateAudioVersionRequest(_selectedVoice, _selectedProvider, _selectedModel, _idempotencyKey);
            var result = await ApiClient.CreateAudioVersionAsync(StoryId, request, _cts.Token);
            // On success the picker state is reset before reloading, so the next render shows the
            // updated list with the toggle button back.
            if (result.Success)
            {
                _idempotencyKey = null;
                _creating = false;
                _selectedVoice = null;
                await ReloadVersionsAsync();
                if (FeatureFlags.CreditsEnabled)
                {
                    _ = AuthState.IsLoggedIn;
                    var balance = await ApiClient.GetCreditBalanceAsync(_cts.Token);
                    // A null balance response keeps the previous _balance instead of blanking the
                    // cost line.
                    _balance = balance?.Balance ?? _balance;
                }
            }
            else if (result.StatusCode == 402)
            {
                // Funds gate: stay open, link to /wallet.
                _insufficientCredits = true;
                _idempotencyKey = null;
            }
            else
            {
                _createError = true;
                _idempotencyKey = null;
            }
        }
        catch (OperationCanceledException) { /* navigation / dispose mid-call — swallow */ }
        catch (Exception ex)
        {
            // Any other failure is logged with the story id and shown as the generic create error;
            // the key is cleared so a retry gets a new one.
            Logger.LogWarning(ex, "AudioVersionsPanel: CreateAudioVersionAsync threw for story {StoryId}.", StoryId);
            _createError = true;
            _idempotencyKey = null;
        }
        finally
        {
            // Runs on every path, cancellation included, so Submit and Cancel are enabled again.
            _submitting = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    // ── Set active / Delete ──────────────────────────────────────────

    private async Task SetActiveAsync(int audioId)
    {
        // Shares _busy with ConfirmDeleteAsync. A false result from the API leaves the list
        // unchanged and shows no message.
        if (_busy) return;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var user = AuthState.IsLoggedIn;
            if (await ApiClient.ActivateAudioVersionAsync(StoryId, audioId, _cts.Token))
                await ReloadVersionsAsync();
        }
        catch (OperationCanceledException) { /* navigation / dispose mid-call — swallow */ }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Only records the target and arms the flag. The render adds the dialog, and
    /// OnAfterRenderAsync then opens it.
    /// </summary>
    private async Task RequestDeleteAsync(int audioId)
    {
        _deleteConfirmAudioId = audioId;
        _openDeleteDialogOnNextRender = true;
        await InvokeAsync(StateHasChanged);
    }

    private async Task CancelDeleteAsync()
    {
        // Closes first, while the dialog is still in the DOM. Clearing the id then removes it on
        // the next render.
        await Js.InvokeVoidAsync("garrelorDialog.close", _deleteDialog);
        _deleteConfirmAudioId = null;
        await InvokeAsync(StateHasChanged);
    }

    private async Task ConfirmDeleteAsync()
    {
        await Js.InvokeVoidAsync("garrelorDialog.close", _deleteDialog);
        // The id is read before being cleared, because clearing it removes the dialog. With no
        // pending id the method stops after closing.
        var audioId = _deleteConfirmAudioId;
        _deleteConfirmAudioId = null;
        if (audioId is null) return;
        // The row guard is set only once the user has confirmed, not when the dialog opens.
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var user = AuthState.IsLoggedIn;
            if (await ApiClient.DeleteAudioVersionAsync(StoryId, audioId.Value, _cts.Token))
                await ReloadVersionsAsync();
        }
        catch (OperationCanceledException) { /* navigation / dispose mid-call — swallow */ }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    public void Dispose()
    {
        // Cancelling makes pending API calls throw OperationCanceledException, which every handler
        // here catches.
        _cts.Cancel();
        _cts.Dispose();
    }
}
