/*
 * Holds the publish-flow choices for one draft: whether audio is on, with its voice, provider and
 * model; own voice or a shared voice listing with its credits per use; pseudonym; and
 * serialization with the next expected installment. SetAudio, SetMyVoice and SetSharedVoice each
 * take a draft id, while SetPseudonym and SetSerialization do not.
 */
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Entities;

namespace GarreLor.App.Shared.Services;

public interface IDraftPublishState
{
    int? DraftId { get; }
    int? PseudonymId { get; }
    bool AudioEnabled { get; }
    string? SelectedVoice { get; }
    StoryAudioProvider Provider { get; }
    string? Model { get; }
    bool UseMyVoice { get; }
    int? MyVoiceId { get; }
    int? SharedVoiceListingId { get; }
    int SharedVoiceCreditsPerUse { get; }
    void SetAudio(int draftId, bool audioEnabled, string? selectedVoice, StoryAudioProvider provider, string? model);
    void SetMyVoice(int draftId, int? voiceId = null);
    void SetSharedVoice(int draftId, int listingId, int creditsPerUse);
    void SetPseudonym(int? pseudonymId);
    bool IsSerialized { get; }
    DateTime? NextInstallmentExpectedAt { get; }
    void SetSerialization(bool isSerialized, DateTime? nextInstallmentExpectedAt);
    void Clear();
}
