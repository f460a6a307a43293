using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Pages.Stories.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Entities;
using System.Text.RegularExpressions;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Step 3 of the publish flow (<c>/write/{id}/publish/audio</c>). The
/// writer either turns AI narration on and picks a voice via
/// <see cref="NarrationOptions"/>, or leaves it off and the story
/// publishes text-first. Stories over the narration length limit keep
/// the switch disabled.
/// </summary>
public partial class PublishAudio
{
    [Parameter] public int Id { get; set; }

    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private ILogger<PublishAudio> Logger { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IDraftPublishState PublishState { get; set; } = default!;
    [Inject] private IPublishAudioStepState StepState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private StoryDetailDto? _draft;
    private int _totalChars;
    private bool _audioEnabled;
    // The shared narration-selection layer owns the voice choice:
    // system TTS, premium providers, synthetic voices and the writer's
    // cloned voices.
    private NarrationSelection _selection = new(default(StoryAudioProvider), null, null, false, null, null, 0);
    private bool _myVoiceAvailable;
    private bool _marketplaceAvailable;

    /// <summary>True once the draft load has actually been attempted
    /// (mirrors <c>Write.razor</c>'s <c>_chaptersLoadAttempted</c>),
    /// separating the pre-first-load "loading" state from a completed
    /// load that genuinely came back empty — which gets a retryable
    /// error surface (<see cref="PublishDraftUnavailable"/>) instead of
    /// a plain, misleading empty state.</summary>
    private bool _draftLoadAttempted;

    private const int MaxAudioChars = 200_000;

    private static readonly Regex s_tagStripper = new("<[^>]+>", RegexOptions.Compiled);

    /// <summary>
    /// Audio-off can always continue. Audio-on with a generating provider
    /// needs a picked voice (we have no fallback voice).
    /// </summary>
    /// <remarks>A shared marketplace voice short-circuits the whole check:
    /// its provider drives narration, so this step has no voice of its own
    /// to validate.</remarks>
    private bool CanContinue =>
        _selection.UseMyVoice ||  // writer's own cloned voice — no synth validation
        _selection.MarketplaceListingId.HasValue ||
        !_audioEnabled ||
        !IsSynthProvider ||
        !string.IsNullOrEmpty(_selection.SelectedVoice);

    /// <summary>
    /// True when the selection is a provider that generates narration
    /// (not the device system TTS).
    /// </summary>
    private bool IsSynthProvider =>
        _selection.Provider != StoryAudioProvider.System;

    /// <summary>
    /// This is called after every toggle and every voice change, so moving between steps and coming
    /// back restores the last choice.
    /// </summary>
    private void SaveStepState()
    {
        // Before the draft loads there is no draft Id to key the saved state on, so nothing is
        // stored.
        if (_draft is null) return;
        StepState.Save(_draft.Id, _audioEnabled, _selection.Provider, _selection.SelectedVoice,
            _selection.Model, _selection.UseMyVoice, _selection.MyVoiceId,
            _selection.MarketplaceListingId, _selection.MarketplaceCreditsPerUse);
    }

    /// <summary>Fetches the draft but treats a thrown exception (other than
    /// <see cref="ObjectDisposedException"/>) as well as a null response as
    /// "unavailable" rather than letting the exception propagate.</summary>
    private async Task<StoryDetailDto?> TryLoadDraftAsync()
    {
        try
        {
            return await ApiClient.GetDraftAsync(Id);
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            Logger.LogWarning(ex, "PublishAudio: draft load threw draftId={DraftId}.", Id);
            return null;
        }
        finally
        {
            // This runs in finally, so a throw, a null and a success all flip the page from
            // "loading" to either the draft or the retry surface.
            _draftLoadAttempted = true;
        }
    }

    private async Task RetryLoadDraftAsync()
    {
        // Clearing the flag and re-rendering first shows the loading text again instead of the
        // unavailable panel while the retry runs.
        _draftLoadAttempted = false;
        StateHasChanged();
        await OnInitializedAsync();
    }

    protected override async Task OnInitializedAsync()
    {
        if (!AuthState.IsLoggedIn)
        {
            // Logged-out users see the login prompt, so nothing is loaded for them.
            return;
        }

        // replace: true keeps this skipped step out of history, so going back from terms does not
        // land here and redirect forward again.
        if (!Flags.AudioGeneration)
        {
            // Audio is hidden — the story goes out text-first, so the
            // wizard has nothing for this step to do. Skip it.
            Navigation.NavigateTo($"/write/{Id}/publish/terms", forceLoad: false, replace: true);
            return;
        }

        _draft = await TryLoadDraftAsync();
        if (_draft is null) return;

        // The sum is compared to MaxAudioChars. Over 200,000 characters the switch is disabled and
        // the too-long banner shows, and a restored AudioChecked of true is cleared.
        _totalChars = _draft.Chapters.Sum(c => CountChars(c.Content));
        // The writer's own voice needs both cloning flags and a
        // premium account.
        _myVoiceAvailable = Flags.VoiceCloningEnabled
                            && Flags.VoiceCloningIvcEnabled
                            && AuthState.CurrentUser?.IsPremium == true;
        _marketplaceAvailable = Flags.VoiceSharingEnabled && Flags.CreditsEnabled;

        // The saved step state holds a single draft, so it is restored only when it belongs to
        // this Id. A saved cloned voice is dropped when the account no longer qualifies, and a
        // saved marketplace voice is dropped when sharing or credits are off, so a stale choice
        // cannot get past CanContinue.
        var restored = StepState.DraftId == Id;
        // When the saved state is for another draft, audio starts off with an empty selection.
        if (restored)
        {
            _audioEnabled = StepState.AudioChecked && _totalChars <= MaxAudioChars;
            _selection = new NarrationSelection(
                StepState.Provider,
                StepState.SelectedVoice,
                StepState.Model,
                StepState.UseMyVoice && _myVoiceAvailable,
                StepState.MyVoiceId,
                _marketplaceAvailable ? StepState.MarketplaceListingId : null,
                _marketplaceAvailable ? StepState.MarketplaceCreditsPerUse : 0);
        }
    }

    private static int CountChars(string? html)
    {
        if (string.IsNullOrEmpty(html)) return 0;
        // Tags become spaces rather than being removed, so "a</p><p>b" counts as "a b" (3
        // characters) and words on either side of a tag are not joined.
        var stripped = s_tagStripper.Replace(html, " ");
        // Tag-stripped, whitespace-collapsed count — close to what the
        // player will actually speak/show.
        return Regex.Replace(stripped, "\\s+", " ").Trim().Length;
    }

    private void OnAudioToggled(ChangeEventArgs e)
    {
        // e.Value is a bool for <input type="checkbox">, not a string.
        _audioEnabled = e.Value is true;
        SaveStepState();
    }

    /// <summary>The narration card reports the writer's full voice decision —
    /// system TTS / premium provider (+voice/model) / synthetic voice. Keep it
    /// and persist to the wizard state.</summary>
    private void OnNarrationSelectionChanged(NarrationSelection selection)
    {
        _selection = selection;
        SaveStepState();
    }

    /// <summary>Navigates onward with the chosen output provider/voice/model
    /// so the next step can respect it without re-prompting.</summary>
    private Task ContinueToTermsAsync()
    {
        if (_draft is null) return Task.CompletedTask;

        // Shared marketplace voice — supersedes the narrator path:
        // the voice's provider drives narration, and the cost is
        // captured up front so the terms step shows it.
        if (_selection.MarketplaceListingId is int sharedListingId)
        {
            PublishState.SetSharedVoice(_draft.Id, sharedListingId, _selection.MarketplaceCreditsPerUse);
            Navigation.NavigateTo($"/write/{Id}/publish/terms", forceLoad: false);
            return Task.CompletedTask;
        }

        // The writer's own cloned voice. Same short-circuit as the
        // shared voice: no TTS, so no provider/model/state to snapshot.
        // Stored on the draft state so the terms step can echo it.
        if (_selection.UseMyVoice)
        {
            PublishState.SetMyVoice(_draft.Id, _selection.MyVoiceId);
            Navigation.NavigateTo($"/write/{Id}/publish/terms", forceLoad: false);
            return Task.CompletedTask;
        }

        // Audio on → the narration card already carries the chosen provider +
        // voice.
        var voice = _audioEnabled && IsSynthProvider ? _selection.SelectedVoice : null;
        PublishState.SetAudio(_draft.Id, !string.IsNullOrEmpty(voice),
            voice, _selection.Provider, _selection.Model);
        Navigation.NavigateTo($"/write/{Id}/publish/terms", forceLoad: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The voice choice is already saved by SaveStepState, so nothing more is stored here.
    /// </summary>
    private void BackToCover()
    {
        Navigation.NavigateTo($"/write/{Id}/publish/cover", forceLoad: false);
    }
}
