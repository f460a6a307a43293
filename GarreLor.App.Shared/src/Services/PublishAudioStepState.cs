/*
 * Holds the audio choices made in a publish step for one draft so they can be read back later.
 * Save overwrites every field in one call, replacing any earlier draft's choices. Clear resets all
 * of them to null, false or zero, so a null DraftId means nothing is stored.
 */
namespace GarreLor.App.Shared.Services;

public sealed class PublishAudioStepState : IPublishAudioStepState
{
    public int? DraftId { get; private set; }
    public bool AudioChecked { get; private set; }
    public GarreLor.Domain.Entities.StoryAudioProvider Provider { get; private set; }
    public string? SelectedVoice { get; private set; }
    public string? Model { get; private set; }
    public bool UseMyVoice { get; private set; }
    public int? MyVoiceId { get; private set; }
    public int? MarketplaceListingId { get; private set; }
    public int MarketplaceCreditsPerUse { get; private set; }

    public void Save(int draftId, bool audioChecked, GarreLor.Domain.Entities.StoryAudioProvider provider, string? selectedVoice, string? model, bool useMyVoice, int? myVoiceId, int? marketplaceListingId, int marketplaceCreditsPerUse)
    {
        DraftId = draftId;
        AudioChecked = audioChecked;
        Provider = provider;
        SelectedVoice = selectedVoice;
        Model = model;
        UseMyVoice = useMyVoice;
        MyVoiceId = myVoiceId;
        MarketplaceListingId = marketplaceListingId;
        MarketplaceCreditsPerUse = marketplaceCreditsPerUse;
    }

    public void Clear()
    {
        DraftId = null;
        AudioChecked = false;
        // Provider has no null state, so after Clear it reads as the enum's zero value, whichever
        // member that is.
        Provider = default;
        SelectedVoice = null;
        Model = null;
        UseMyVoice = false;
        MyVoiceId = null;
        MarketplaceListingId = null;
        MarketplaceCreditsPerUse = 0;
    }
}
