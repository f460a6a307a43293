#nullable enable
using System;
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Entities;
// @patterns Singleton
//
// App-wide holder for the publish-sheet selections that have to survive the
// navigation from the catalog page to the preview page, where the story is
// finally published.

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Mutable, app-wide holder for the publish-sheet selections.
/// <see cref="Clear"/> resets them so the next story starts from a clean slate.
/// </summary>
public sealed class DraftPublishState : IDraftPublishState
{
    /// <summary>Story the selections apply to, or null if none set. Read-only externally.</summary>
    public int? DraftId { get; private set; }

    /// <summary>Reader pseudonym ID, or null = real name. Read-only externally.</summary>
    public int? PseudonymId { get; private set; }

    /// <summary>True only when the user toggled the audio switch on for this story.</summary>
    public bool AudioEnabled { get; private set; }

    /// <summary>Selected narrator/voice id when <see cref="AudioEnabled"/> is true; otherwise null.</summary>
    public string? SelectedVoice { get; private set; }

    /// <summary>
    /// Selected audio provider when <see cref="AudioEnabled"/> is true.
    /// <see cref="StoryAudioProvider.LegacyPublicVoice"/> is the neutral
    /// "no preference" value. Read-only externally.
    /// </summary>
    public StoryAudioProvider Provider { get; private set; }

    /// <summary>TTS model paired with <see cref="Provider"/>, or null.</summary>
    public string? Model { get; private set; }

    /// <summary>True when the user has picked "Use my voice". Mutually exclusive with <see cref="AudioEnabled"/>.</summary>
    public bool UseMyVoice { get; private set; }

    /// <summary>Specific clone voice ID, or null = "active" (server picks). Only meaningful when <see cref="UseMyVoice"/> is true.</summary>
    public int? MyVoiceId { get; private set; }

    /// <summary>The selected shared voice listing, or null. Mutually exclusive with <see cref="UseMyVoice"/>.</summary>
    public int? SharedVoiceListingId { get; private set; }

    /// <summary>The listing's per-use credit cost the user agreed to at selection time. 0 when no shared voice is selected.</summary>
    public int SharedVoiceCreditsPerUse { get; private set; }

    /// <summary>Sets the audio selections for the "narrator on, voice picked" case.</summary>
    public void SetAudio(int draftId, bool audioEnabled, string? selectedVoice, StoryAudioProvider provider, string? model)
    {
        // Picking narrator audio clears the "my voice" and shared-voice choices. MyVoiceId is left
        // as it was, but it has no meaning while UseMyVoice is false.
        DraftId = draftId;
        AudioEnabled = audioEnabled;
        SelectedVoice = selectedVoice;
        Provider = provider;
        Model = model;
        UseMyVoice = false;
        SharedVoiceListingId = null;
        SharedVoiceCreditsPerUse = 0;
    }

    /// <summary>"Use my voice" case; resets the other audio selections.</summary>
    public void SetMyVoice(int draftId, int? voiceId = null)
    {
        // Each setter clears the other two voice modes, so at most one of audio, "my voice" and
        // shared voice is active at a time.
        DraftId = draftId;
        UseMyVoice = true;
        MyVoiceId = voiceId;
        AudioEnabled = false;
        SelectedVoice = null;
        // Resetting to LegacyPublicVoice matches the neutral value that Clear sets.
        Provider = StoryAudioProvider.LegacyPublicVoice;
        Model = null;
        SharedVoiceListingId = null;
        SharedVoiceCreditsPerUse = 0;
    }

    /// <summary>
    /// "Use a shared voice" case -- mutually exclusive with
    /// <see cref="AudioEnabled"/>/<see cref="UseMyVoice"/>. Resets every
    /// other voice/audio selection. <paramref name="creditsPerUse"/> is the
    /// listing's per-use credit cost the user was shown and agreed to.
    /// </summary>
    public void SetSharedVoice(int draftId, int listingId, int creditsPerUse)
    {
        // Shared voice is the only mode that records a cost. Every other setter and Clear reset
        // that cost to 0.
        DraftId = draftId;
        SharedVoiceListingId = listingId;
        SharedVoiceCreditsPerUse = creditsPerUse;
        AudioEnabled = false;
        SelectedVoice = null;
        Provider = StoryAudioProvider.LegacyPublicVoice;
        Model = null;
        UseMyVoice = false;
        // Unlike SetAudio, this also clears MyVoiceId.
        MyVoiceId = null;
    }

    /// <summary>Sets the reader pseudonym. Pass null to clear.</summary>
    public void SetPseudonym(int? pseudonymId) => PseudonymId = pseudonymId;

    /// <summary>
    /// True when the user chose to promise further instalments for this publish.
    /// </summary>
    public bool IsSerialized { get; private set; }

    /// <summary>
    /// Promised next-instalment date. Only non-null when
    /// <see cref="IsSerialized"/> is true.
    /// </summary>
    public DateTime? NextInstallmentExpectedAt { get; private set; }

    /// <summary>
    /// Sets the two serial-promise fields together. When
    /// <paramref name="isSerialized"/> is false, the date is forced to null.
    /// </summary>
    public void SetSerialization(bool isSerialized, DateTime? nextInstallmentExpectedAt)
    {
        IsSerialized = isSerialized;
        // If isSerialized is false, any date the caller passed is discarded, so a date without a
        // serial promise can never be stored.
        NextInstallmentExpectedAt = isSerialized ? nextInstallmentExpectedAt : null;
    }

    /// <summary>Resets every selection to its "no preference" value so the next story starts fresh.</summary>
    public void Clear()
    {
        // Pseudonym and serialization are reset here as well, even though the audio setters never
        // touch them.
        DraftId = null;
        AudioEnabled = false;
        SelectedVoice = null;
        Provider = StoryAudioProvider.LegacyPublicVoice;
        Model = null;
        UseMyVoice = false;
        MyVoiceId = null;
        SharedVoiceListingId = null;
        SharedVoiceCreditsPerUse = 0;
        PseudonymId = null;
        IsSerialized = false;
        NextInstallmentExpectedAt = null;
    }
}
