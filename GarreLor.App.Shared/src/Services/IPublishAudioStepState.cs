/*
 * Holds one draft's audio choices from the publish flow: audio on or off, provider, voice, model,
 * own voice with its id, and a marketplace listing with its credits per use. Save writes every
 * field in one call, keyed by the draft id.
 */
namespace GarreLor.App.Shared.Services;

public interface IPublishAudioStepState
{
    int? DraftId { get; }
    bool AudioChecked { get; }
    GarreLor.Domain.Entities.StoryAudioProvider Provider { get; }
    string? SelectedVoice { get; }
    string? Model { get; }
    bool UseMyVoice { get; }
    int? MyVoiceId { get; }
    int? MarketplaceListingId { get; }
    int MarketplaceCreditsPerUse { get; }
    void Save(int draftId, bool audioChecked, GarreLor.Domain.Entities.StoryAudioProvider provider, string? selectedVoice, string? model, bool useMyVoice, int? myVoiceId, int? marketplaceListingId, int marketplaceCreditsPerUse);
    void Clear();
}
