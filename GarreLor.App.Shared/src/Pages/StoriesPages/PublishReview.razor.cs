/*
 * Runs the final publish step for one draft. It loads the draft and restores the audio choice
 * saved earlier in the flow. When offline authoring is supported, it also holds the Publish action
 * behind a sync gate until local edits have synced. The gate's Changed event is routed onto the
 * renderer through InvokeAsync, and the draft is reloaded once the gate clears, so the review
 * shows the synced content. PublishAsync sends the request and branches on held, published,
 * terms-required, response-lost or rejected results. Success goes through CompleteSuccessAsync,
 * which sets the success state, runs any voice narration call and reads the owned story to build
 * the link and staged-episode list.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Pages.StoriesPages.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Entities;
using GarreLor.Shared.DTOs.Credits;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>Review step of the multi-step publish flow. Shows a summary of the draft, the selected audio settings, any validation errors on a failed attempt, and the Publish action. On success the user gets an explicit success state with "View your story", and — for serialized stories — the staged episodes with a release action, or the latest live episode.</summary>
[Route("/write/{Id:int}/publish/review")]
public partial class PublishReview : ComponentBase, IDisposable
{
    /// <summary>
    /// Audio error code used when the publish response was lost but the story turned out to be
    /// published. LocalizeAudioError maps it to the unconfirmed-audio message.
    /// </summary>
    private const string AudioUnconfirmedCode = "client_audio_unconfirmed";

    private StoryDetailDto? _draft;
    private bool _publishing;
    private IOfflineAuthoring? _authoring;
    private IOfflineDraftStore? _offlineDrafts;
    private PublishSyncGate? _syncGate;
    /// <summary>
    /// The page's own copy of the gate phase. It is updated from the gate and can be forced to
    /// SyncFailed locally when a reload after unblocking throws.
    /// </summary>
    private PublishSyncPhase _syncPhase;
    /// <summary>
    /// Set only after the gate's InitializeAsync has finished. Until then publishing stays blocked
    /// and no blocked reason is shown.
    /// </summary>
    private bool _syncGateReady;
    /// <summary>
    /// True while the draft must be reloaded the next time the gate reaches Ready or
    /// ConflictCopied. It is set whenever a blocking phase is seen.
    /// </summary>
    private bool _reloadWhenUnblocked;
    /// <summary>
    /// Gate events are ignored until the first draft load has finished, so they cannot reload or
    /// render against a page that is still initializing.
    /// </summary>
    private bool _formLoaded;
    private string? _audioWarning;
    private bool _heldForReview;
    private bool _takenOffline;
    private bool _hasAudio;
    private string? _selectedVoice;
    private StoryAudioProvider _provider;
    private string? _model;
    private bool _useMyVoice;
    private bool _useSharedVoice;
    private int _sharedVoiceListingId;
    private int _sharedVoiceCreditsPerUse;
    /// <summary>
    /// A fresh key is made on each shared-voice publish attempt and later passed to
    /// EnableSharedVoiceAudioAsync.
    /// </summary>
    private string? _sharedVoiceIdempotencyKey;
    /// <summary>
    /// Separates "still loading" from "load failed": both leave _draft null, but only a finished
    /// attempt sets this flag.
    /// </summary>
    private bool _draftLoadAttempted;
    private bool _publishSucceeded;
    private bool _focusSuccessPanel;
    private ElementReference _successPanel;
    private bool _sharedVoiceFailed;
    private ChapterDto? _latestReleasedChapter;
    private bool _releaseConfirmOpen;
    private bool _releasing;
    private bool _releaseFailed;
    /// <summary>
    /// Keyed by the server's error key. "_general" holds messages not tied to a field.
    /// </summary>
    private Dictionary<string, string> _errors = new();
    private string _audioSummary = "";
    private List<ChapterDto> _stagedChapters = new();

    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IReviewPromptCoordinator ReviewPrompt { get; set; } = default!;
    [Inject] private IGa4EventTracker Ga4 { get; set; } = default!;
    [Inject] private IDraftPublishState PublishState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private ILogger<PublishReview> Logger { get; set; } = default!;
    [Parameter] public int Id { get; set; }

    /// <summary>Whether the offline story-write gate is available on this platform. When it is not, publishing stays online-only. When it is, publishing waits until the draft's local edits have synced.</summary>
    private bool OfflineSupported => _authoring?.IsSupported == true && _offlineDrafts?.IsSupported == true;

    /// <summary>
    /// Blocks only when offline authoring is supported; on other platforms this is always false.
    /// When supported, Publish stays disabled until the gate is initialized and its phase is
    /// exactly Ready, so ConflictCopied still blocks.
    /// </summary>
    private bool PublishBlocked => OfflineSupported && (!_syncGateReady || _syncPhase != PublishSyncPhase.Ready);
    private bool PublishSyncing => PublishBlocked && _syncPhase == PublishSyncPhase.Syncing;
    private bool PublishSyncFailed => PublishBlocked && _syncPhase == PublishSyncPhase.SyncFailed;
    private bool PublishSyncConflict => PublishBlocked && _syncPhase == PublishSyncPhase.ConflictCopied;

    /// <summary>
    /// Gives null while the gate is still initializing, even though publishing is blocked. Syncing
    /// and any phase not listed fall through to the syncing message.
    /// </summary>
    private string? PublishBlockedReason => PublishBlocked && _syncGateReady
        ? _syncPhase switch
        {
            PublishSyncPhase.Offline => L["Publish_BlockedOffline"].Value,
            PublishSyncPhase.SyncFailed => L["Publish_SyncFailed"].Value,
            PublishSyncPhase.ConflictCopied => L["Publish_SyncConflict"].Value,
            _ => L["Publish_BlockedSyncing"].Value,
        }
        : null;

    /// <summary>
    /// Callers must check OfflineSupported first, because the null-forgiving uses depend on it. The
    /// reconnect trigger and connectivity service are optional and may be null. The handler is
    /// attached before InitializeAsync. Events raised meanwhile return early in
    /// ApplySyncGatePhaseAsync because _syncGateReady is still false.
    /// </summary>
    private async Task StartSyncGateAsync(int draftId)
    {
        _syncGate = new PublishSyncGate(
            _authoring!,
            _offlineDrafts!,
            Services.GetService<DraftSyncReconnectTrigger>(),
            connectivity: Services.GetService<IConnectivityState>());
        _syncGate.Changed += OnSyncGateChanged;
        await _syncGate.InitializeAsync(draftId);
        _syncPhase = _syncGate.Phase;
        _syncGateReady = true;
        // Any phase other than Ready means the draft just loaded may be stale. The flag makes the
        // first later unblocked phase reload it.
        _reloadWhenUnblocked = _syncPhase != PublishSyncPhase.Ready;
    }

    /// <summary>
    /// The event handler is synchronous and may fire off the render thread, so the async work is
    /// started and not awaited.
    /// </summary>
    private void OnSyncGateChanged() => _ = ApplySyncGatePhaseSafelyAsync();

    private async Task ApplySyncGatePhaseSafelyAsync()
    {
        try
        {
            // InvokeAsync dispatches onto the component's renderer. An event that arrives after
            // the component is disposed throws ObjectDisposedException, which is ignored here.
            await InvokeAsync(ApplySyncGatePhaseAsync);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private async Task ApplySyncGatePhaseAsync()
    {
        // Nothing happens before the gate and the first load are both done. This stops a gate
        // event from racing OnInitializedAsync.
        if (_syncGate == null || !_syncGateReady || !_formLoaded) return;

        var phase = _syncGate.Phase;
        // Both Ready and ConflictCopied count as synced for the reload. ConflictCopied still keeps
        // Publish blocked through PublishBlocked.
        if (phase is PublishSyncPhase.Ready or PublishSyncPhase.ConflictCopied)
        {
            if (_reloadWhenUnblocked)
            {
                try
                {
                    await ReloadDraftAsync();
                    _reloadWhenUnblocked = false;
                }
                catch (Exception ex) when (ex is not ObjectDisposedException)
                {
                    // A failed reload shows as SyncFailed and leaves _reloadWhenUnblocked set, so
                    // the next gate event tries the reload again.
                    _syncPhase = PublishSyncPhase.SyncFailed;
                    StateHasChanged();
                    return;
                }
                // The phase is read again because the gate may have moved on while the reload was
                // awaited.
                phase = _syncGate?.Phase ?? phase;
            }
        }
        else
        {
            // A blocking phase means edits may still change the server draft, so a reload is
            // queued for when it clears.
            _reloadWhenUnblocked = true;
        }

        _syncPhase = phase;
        StateHasChanged();
    }

    private void RetrySync()
    {
        _syncGate?.RetryNow();
        // Only the phase right after RetryNow is read here; later changes arrive through the
        // Changed event.
        if (_syncGate != null) _syncPhase = _syncGate.Phase;
    }

    private async Task AcknowledgeSyncConflictAsync()
    {
        if (_syncGate == null) return;
        await _syncGate.AcknowledgeConflictAsync();
        _syncPhase = _syncGate.Phase;
    }

    protected override async Task OnInitializedAsync()
    {
        // A logged-out visitor gets no load at all. _draft stays null and _draftLoadAttempted
        // stays false.
        if (!AuthState.IsLoggedIn) return;
        _authoring = Services.GetService<IOfflineAuthoring>();
        _offlineDrafts = Services.GetService<IOfflineDraftStore>();
        // Refreshed before OfflineSupported is read, because that property depends on the
        // authoring service's current IsSupported.
        if (_authoring != null) await _authoring.RefreshAsync();
        // The gate starts before the draft load, so the load below sees whatever the gate's
        // initialization has already synced.
        if (OfflineSupported && Id > 0) await StartSyncGateAsync(Id);
        await TryInitialDraftLoadAsync();
        // Set even when the load failed, so later gate events are handled once a retry succeeds.
        _formLoaded = true;
        if (_draft == null) return;
        await ApplySyncGatePhaseAsync();
        HydrateAudioChoice();
    }

    /// <summary>
    /// Any failure except disposal is logged and leaves _draft null. The page then shows the
    /// load-error state, because the finally block always marks the attempt.
    /// </summary>
    private async Task TryInitialDraftLoadAsync()
    {
        try
        {
            await ReloadDraftAsync();
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            Logger.LogWarning(ex, "PublishReview: draft load threw draftId={DraftId}.", Id);
            _draft = null;
        }
        finally
        {
            _draftLoadAttempted = true;
        }
    }

    private async Task RetryLoadDraftAsync()
    {
        // Clearing the flag and rendering first puts the page back into its loading state during
        // the retry.
        _draftLoadAttempted = false;
        StateHasChanged();
        await TryInitialDraftLoadAsync();
        if (_draft == null) return;
        await ApplySyncGatePhaseAsync();
        HydrateAudioChoice();
    }

    /// <summary>
    /// Audio state is taken from the shared publish state only when it belongs to this draft. It is
    /// checked in a fixed order: a standard voice, then my-voice, then a shared voice. For example,
    /// state for draft 7 with SelectedVoice "v" and provider P gives the summary "P · v"; state for
    /// another draft leaves audio off.
    /// </summary>
    private void HydrateAudioChoice()
    {
        if (PublishState.DraftId == Id && PublishState.AudioEnabled && !string.IsNullOrEmpty(PublishState.SelectedVoice))
        {
            _hasAudio = true;
            _selectedVoice = PublishState.SelectedVoice;
            _provider = PublishState.Provider;
            _model = PublishState.Model;
            _audioSummary = $"{_provider} · {_selectedVoice}";
        }
        else if (PublishState.DraftId == Id && PublishState.UseMyVoice)
        {
            _useMyVoice = true;
            _hasAudio = true;
            _audioSummary = L["PublishReview_MyVoiceSummary"];
        }
        else if (PublishState.DraftId == Id && PublishState.SharedVoiceListingId.HasValue)
        {
            _useSharedVoice = true;
            _hasAudio = true;
            _sharedVoiceListingId = PublishState.SharedVoiceListingId.Value;
            _sharedVoiceCreditsPerUse = PublishState.SharedVoiceCreditsPerUse;
            _audioSummary = string.Format(L["PublishReview_SharedVoiceSummary"].Value, _sharedVoiceCreditsPerUse);
        }
    }

    /// <summary>The story id set by a successful publish. Drives the in-page success state. 0 until then, so the page never points at a story.</summary>
    private int PublishedStoryId { get; set; }

    /// <summary>The published story's first not-yet-released chapter, when there is one.</summary>
    private int? StagedChapterId => _stagedChapters.Count > 0 ? _stagedChapters[0].Id : null;

    /// <summary>The episode the writer released from this success panel, for the confirmation line and the narration next step.</summary>
    private ChapterDto? _releasedChapter;

    private int? ReleasedChapterId => _releasedChapter?.Id;

    /// <summary>
    /// A version above 1 means a published story is being republished, which gets its own title.
    /// </summary>
    private string SuccessTitle => _draft?.Version > 1
        ? L["PublishReview_Success_TitleNewVersion"].Value
        : L["PublishReview_Success_Title"].Value;

    /// <summary>
    /// May be read only while _stagedChapters has at least one entry. With 3 staged chapters the
    /// "Many" text gets 3 and the first chapter's label.
    /// </summary>
    private string StagedMessage => _stagedChapters.Count == 1
        ? string.Format(L["PublishReview_Staged_One"].Value, ChapterLabel(_stagedChapters[0]))
        : string.Format(L["PublishReview_Staged_Many"].Value, _stagedChapters.Count, ChapterLabel(_stagedChapters[0]));

    /// <summary>
    /// OrderIndex is zero-based, so an untitled chapter at OrderIndex 0 is labelled with the number
    /// 1.
    /// </summary>
    private string ChapterLabel(ChapterDto chapter) => string.IsNullOrWhiteSpace(chapter.Title)
        ? string.Format(L["PublishReview_ChapterFallback"].Value, chapter.OrderIndex + 1)
        : chapter.Title!;

    /// <summary>Moves focus to the success panel once after a publish, so a screen reader announces it instead of the button it has just left.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag is cleared before the await, so later renders never pull focus back to the
        // panel.
        if (!_focusSuccessPanel || !_publishSucceeded) return;
        _focusSuccessPanel = false;
        try { await _successPanel.FocusAsync(); }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            Logger.LogDebug(ex, "PublishReview: focusing the success panel failed.");
        }
    }

    private async Task PublishAsync()
    {
        if (_draft == null) return;
        // Double-click guard: once the story has published, a second request must not publish again.
        if (_publishing || _publishSucceeded || _heldForReview) return;
        // Publishing waits for the sync gate whenever offline authoring applies.
        if (PublishBlocked) return;
        _errors.Clear();
        _audioWarning = null;
        _publishing = true;
        // Renders the busy state before the network call, so the button reflects _publishing at
        // once.
        await InvokeAsync(StateHasChanged);

        var draft = _draft;
        var outcome = "error";
        IReadOnlyCollection<string> reasons = Array.Empty<string>();
        // Used only for the outcome log. It starts from the flow's choice or the draft and is
        // replaced by the published story's value when one is read.
        var serialized = (Flags.SerializedStories && PublishState.IsSerialized) || draft.IsSerialized;
        var stopwatch = Stopwatch.StartNew();
        var durationMs = 0L;
        try
        {
            // Draft slugs that start with "draft-" are not requested. "draft-12" gives null, while
            // "my-tale" is sent as is.
            var requestedSlug = !string.IsNullOrWhiteSpace(draft.Slug) && !draft.Slug.StartsWith("draft-", StringComparison.Ordinal)
                ? draft.Slug
                : null;
            // Only a standard voice is sent with the publish request. My-voice and shared-voice
            // narration are enabled afterwards in CompleteSuccessAsync.
            var enableAudio = _hasAudio && !_useMyVoice && !_useSharedVoice && !string.IsNullOrEmpty(_selectedVoice)
                ? new EnableAudioRequestDto(_selectedVoice, _provider, _model)
                : null;
            if (_useSharedVoice)
            {
                _sharedVoiceIdempotencyKey = Guid.NewGuid().ToString("N");
            }
            // Serial options are sent only when the feature flag is on and the flow chose
            // serialized. Otherwise both arguments are null.
            var serialOptions = Flags.SerializedStories && PublishState.IsSerialized;
            var result = await ApiClient.PublishDraftAsync(
                draft.Id,
                requestedSlug,
                enableAudio,
                PublishState.PseudonymId,
                isSerialized: serialOptions ? true : null,
                nextInstallmentExpectedAt: serialOptions ? PublishState.NextInstallmentExpectedAt : null);
            // Measures only the publish call, not the success follow-ups.
            durationMs = stopwatch.ElapsedMilliseconds;

            // A held story is not shown as published. _heldForReview also stops any further
            // publish attempt from this page.
            if (result.Success && result.HeldForReview)
            {
                outcome = "held";
                PublishState.Clear();
                _heldForReview = true;
                return;
            }

            if (result.Success)
            {
                outcome = "published";
                _takenOffline = result.TakenOffline;
                var published = await CompleteSuccessAsync(draft, requestedSlug, result.AudioError);
                serialized = published?.IsSerialized ?? serialized;
                return;
            }

            // Sorted ordinally so the logged reasons are in a stable order.
            reasons = result.Errors.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray();
            if (result.Errors.TryGetValue("writer_terms", out var termsCode) && termsCode == "writer_terms_required")
            {
                outcome = "rejected";
                // The server needs the writer terms accepted first, so the user is sent to the
                // terms step.
                Navigation.NavigateTo($"/write/{Id}/publish/terms");
                return;
            }

            // A "story" or "_general" error may hide a publish that reached the server, so the
            // owned story is read to check.
            if (result.Errors.ContainsKey("story") || result.Errors.ContainsKey("_general"))
            {
                var published = await TryGetOwnedStoryAsync(draft.Id);
                if (published?.IsPublished == true)
                {
                    outcome = "published_response_lost";
                    _takenOffline = published.IsReportDisabled;
                    Logger.LogInformation("Publish response lost but story is published draftId={DraftId}.", draft.Id);
                    // Audio is treated as unconfirmed when narration was chosen or when an earlier
                    // version may have had narration to carry over.
                    var audioWasConfigured = _hasAudio || draft.Version > 1;
                    await CompleteSuccessAsync(draft, requestedSlug, audioWasConfigured ? AudioUnconfirmedCode : null, published);
                    serialized = published.IsSerialized;
                    return;
                }
            }

            // A "_general" error counts as a failed attempt. Field errors alone count as a
            // rejection.
            outcome = result.Errors.ContainsKey("_general") ? "failed" : "rejected";
            foreach (var (key, message) in result.Errors)
                _errors[key] = LocalizePublishError(key, message);
            // Guarantees at least one visible message when the server reported no usable keys.
            if (_errors.Count == 0)
                _errors["_general"] = L["Publish_Error_Generic"];
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            // Keeps the call duration if it was already measured before a later step threw.
            if (durationMs == 0) durationMs = stopwatch.ElapsedMilliseconds;
            Logger.LogWarning(ex, "PublishReview: publish attempt threw draftId={DraftId}.", draft.Id);
            // If success was already recorded before the exception, the success state stays and no
            // error is added.
            if (!_publishSucceeded)
            {
                outcome = "error";
                _errors["_general"] = L["PublishReview_Error_Unconfirmed"];
            }
        }
        finally
        {
            // Runs on every path, including the early returns, so each attempt clears the busy
            // flag and logs exactly once.
            _publishing = false;
            LogOutcome(draft, serialized, outcome, reasons, durationMs);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>The one structured outcome per publish attempt. Error codes and the draft's own fields only — never story text.</summary>
    private void LogOutcome(
        StoryDetailDto draft,
        bool serialized,
        string outcome,
        IReadOnlyCollection<string> reasons,
        long durationMs) =>
        Logger.Log(
            outcome is "failed" or "error" ? LogLevel.Warning : LogLevel.Information,
            "Publish outcome draftId={DraftId} version={Version} serialized={Serialized} outcome={Outcome} reasons=[{Reasons}] durationMs={DurationMs} stagedChapters={Staged}",
            draft.Id,
            draft.Version,
            serialized,
            outcome,
            string.Join(",", reasons),
            durationMs,
            _stagedChapters.Count);

    /// <summary>
    /// Returns null on any failure except disposal. Callers treat null as "state unknown".
    /// </summary>
    private async Task<StoryDetailDto?> TryGetOwnedStoryAsync(int storyId)
    {
        try
        {
            return await ApiClient.GetOwnedStoryAsync(storyId);
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            Logger.LogWarning(ex, "PublishReview: owned-story read threw storyId={StoryId}.", storyId);
            return null;
        }
    }

    /// <summary>Target of "View your story" on the success panel.</summary>
    private string? _storyHref = "";

    /// <summary>Records the publish success first, then runs the success-only follow-ups.
    /// <paramref name="published"/> may already hold the owner read, so it is not requested a second time.</summary>
    private async Task<StoryDetailDto?> CompleteSuccessAsync(StoryDetailDto draft, string? requestedSlug, string? audioError, StoryDetailDto? published = null)
    {
        // The event key is built from the draft id.
        await Ga4.TrackStoryPublishedAsync(draft.Id, draft.Category, draft.Language, $"story_published:{draft.Id}");
        _publishSucceeded = true;
        _focusSuccessPanel = true;
        PublishedStoryId = draft.Id;
        // The link is set right away from the requested slug or the id, so it works even if a
        // later step fails. It is recomputed after the owned-story read.
        _storyHref = StoryHref(published, requestedSlug, draft.Id);

        try
        {
            if (_useMyVoice)
            {
                if (!await ApiClient.EnableMyVoiceAudioAsync(draft.Id, PublishState.MyVoiceId))
                {
                    _audioWarning = L["PublishReview_MyVoiceEnableFailed"];
                }
            }
            else if (_useSharedVoice)
            {
                // A missing balance or one below the per-use cost skips the enable call. For
                // example, a cost of 5 with a balance of 3 shows the insufficient-credits warning.
                var balance = await ApiClient.GetCreditBalanceAsync();
                if (balance == null || balance.Balance < _sharedVoiceCreditsPerUse)
                {
                    _audioWarning = L["PublishReview_SharedVoiceInsufficientCredits"];
                }
                else if (!await ApiClient.EnableSharedVoiceAudioAsync(draft.Id, _sharedVoiceListingId, _sharedVoiceIdempotencyKey))
                {
                    _audioWarning = L["PublishReview_SharedVoiceEnableFailed"];
                }
            }
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            Logger.LogWarning(ex, "PublishReview: post-publish narration hop threw draftId={DraftId} myVoice={MyVoice} sharedVoice={SharedVoice}.", draft.Id, _useMyVoice, _useSharedVoice);
            _audioWarning = _useSharedVoice
                ? L["PublishReview_SharedVoiceEnableFailed"]
                : L["PublishReview_AudioError_Generic"];
        }
        // Set when shared voice was chosen and any warning was raised for it, whether from
        // credits, the enable call or an exception.
        _sharedVoiceFailed = _useSharedVoice && !string.IsNullOrEmpty(_audioWarning);

        PublishState.Clear();
        // This call is not awaited.
        ReviewPrompt.SignalPositiveEventAsync(ReviewTrigger.PublishedStory);

        // With my-voice or shared-voice narration, the carry-over codes are not shown as a warning.
        var audioProjectedWithPublish = _useMyVoice || _useSharedVoice;
        if (audioProjectedWithPublish)
        {
            audioProjectedWithPublish = audioError is "narration_not_carried_over" or "narration_partially_carried_over";
        }
        if (!string.IsNullOrEmpty(audioError) && !audioProjectedWithPublish)
        {
            // An unconfirmed-audio code does not replace a warning that is already set.
            if (audioError != AudioUnconfirmedCode || string.IsNullOrEmpty(_audioWarning))
            {
                _audioWarning = LocalizeAudioError(audioError);
            }
        }

        // A story passed in by the response-lost path is reused, so the owner read is not made
        // twice.
        if (published == null)
        {
            published = await TryGetOwnedStoryAsync(draft.Id);
        }
        _storyHref = StoryHref(published, requestedSlug, draft.Id);

        // For a serialized story the success panel offers the unreleased chapters, or else the latest released one.
        if (published?.IsSerialized == true)
        {
            // Sorting by OrderIndex makes the first staged chapter the earliest one, which is the
            // one ConfirmReleaseAsync releases. The latest released chapter is the released one
            // with the highest index.
            var chapters = published.Chapters.OrderBy(c => c.OrderIndex).ToList();
            _stagedChapters = chapters.Where(c => !c.IsReleased).ToList();
            _latestReleasedChapter = chapters.LastOrDefault(c => c.IsReleased);
        }
        return published;
    }

    /// <summary>
    /// Uses the server's slug unless it is a "draft-" placeholder, then the requested slug, then
    /// the numeric id. With no story, no slug and id 42 it returns "/stories/42".
    /// </summary>
    private static string? StoryHref(StoryDetailDto? published, string? requestedSlug, int id)
    {
        var slug = published?.Slug;
        if (!string.IsNullOrWhiteSpace(slug) && !slug.StartsWith("draft-", StringComparison.Ordinal))
            return "/stories/" + slug;
        if (!string.IsNullOrWhiteSpace(requestedSlug))
            return "/stories/" + requestedSlug;
        return $"/stories/{id}";
    }

    /// <summary>
    /// Null and unknown codes fall back to the generic audio message.
    /// </summary>
    private string? LocalizeAudioError(string? code) => code switch
    {
        "invalid_voice" => L["PublishReview_AudioError_InvalidVoice"],
        "audio_enqueue_failed" => L["PublishReview_AudioError_EnqueueFailed"],
        "audio_already_exists" => L["PublishReview_AudioError_AlreadyExists"],
        "story_too_long" => L["PublishReview_AudioError_TooLong"],
        "narration_not_carried_over" => L["PublishReview_AudioError_NotCarriedOver"],
        "narration_partially_carried_over" => L["PublishReview_AudioError_PartiallyCarriedOver"],
        AudioUnconfirmedCode => L["PublishReview_AudioError_Unconfirmed"],
        _ => L["PublishReview_AudioError_Generic"],
    };

    /// <summary>Opens the release confirmation. Nothing is released until the writer confirms.</summary>
    private void AskRelease()
    {
        // Does nothing while a release is running or when no episode is staged.
        if (_releasing || _stagedChapters.Count == 0) return;
        _releaseConfirmOpen = true;
    }

    private void CancelRelease()
    {
        // The dialog cannot be closed while a release request is running.
        if (_releasing) return;
        _releaseConfirmOpen = false;
    }

    /// <summary>Releases the first staged episode. On success the episode leaves the staged list and the panel shows the confirmation; on failure the episode stays staged and an error is shown.</summary>
    private async Task ConfirmReleaseAsync()
    {
        if (_releasing || _stagedChapters.Count == 0) return;
        var chapter = _stagedChapters[0];
        _releasing = true;
        _releaseFailed = false;
        StateHasChanged();
        var ok = false;
        try
        {
            // Uses the id recorded by the publish, which is the draft's id.
            ok = await ApiClient.ReleaseChapterAsync(PublishedStoryId, chapter.Id);
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            Logger.LogWarning(ex, "PublishReview: release threw storyId={StoryId} chapterId={ChapterId}.",
                PublishedStoryId, chapter.Id);
        }
        finally
        {
            // The dialog closes whether the release succeeded, failed or threw.
            _releasing = false;
            _releaseConfirmOpen = false;
        }
        if (ok)
        {
            // Removing the released chapter makes StagedChapterId and the next confirmation point
            // to the following staged chapter.
            _stagedChapters.Remove(chapter);
            _releasedChapter = chapter;
            _latestReleasedChapter = chapter;
            Logger.LogInformation("PublishReview: released staged chapter storyId={StoryId} chapterId={ChapterId} remainingStaged={Remaining}.",
                PublishedStoryId, chapter.Id, _stagedChapters.Count);
        }
        else
        {
            _releaseFailed = true;
            Logger.LogWarning("PublishReview: release failed storyId={StoryId} chapterId={ChapterId}.", PublishedStoryId, chapter.Id);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Unknown keys show the server's message unchanged.
    /// </summary>
    private string LocalizePublishError(string key, string serverMessage) => key switch
    {
        "story" => L["PublishReview_Error_DraftNotFound"],
        "title" => L["Publish_Error_TitleRequired"],
        "description" => L["Publish_Error_DescriptionRequired"],
        "category" => L["Publish_Error_CategoryRequired"],
        "language" => L["PublishReview_Error_Language"],
        "isAiGenerated" => L["Publish_Error_AiRequired"],
        "minAge" => L["PublishReview_Error_AgeRating"],
        "chapters" => L["Publish_Error_ChaptersRequired"],
        "slug" => L["PublishReview_Error_Slug"],
        // A general failure may still have published the story, so it is named as unconfirmed.
        "_general" => L["PublishReview_Error_Unconfirmed"],
        _ => serverMessage,
    };

    /// <summary>
    /// Goes back to the audio step when audio generation is on, otherwise to the cover step.
    /// </summary>
    private void Back() =>
        Navigation.NavigateTo(Flags.AudioGeneration ? $"/write/{Id}/publish/audio" : $"/write/{Id}/publish/cover");

    /// <summary>
    /// Exceptions propagate, and every caller catches them.
    /// </summary>
    private async Task ReloadDraftAsync()
    {
        var d = await ApiClient.GetDraftAsync(Id);
        _draft = d;
    }

    public void Dispose()
    {
        if (_syncGate != null)
        {
            // The handler is detached before disposal, so no new gate events reach this component.
            // Events already in flight end in the ObjectDisposedException catch.
            _syncGate.Changed -= OnSyncGateChanged;
            _syncGate.Dispose();
        }
    }
}
