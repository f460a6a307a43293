/*
 * Declares the feature switches as get-only bools, so code holding an IFeatureFlags can read a
 * flag but never set one. Callers read one named flag where they gate a feature, and the interface
 * itself links no flag to another. Adding a member obliges every implementing class to supply it
 * before the code compiles.
 */
namespace GarreLor.Shared.Configuration;

/// <summary>
/// Read-only view of the feature flags: <see cref="FeatureFlags"/> reads them live from configuration,
/// <see cref="StaticFeatureFlags"/> holds a fixed set.
/// </summary>
public interface IFeatureFlags
{
    /// <summary>
    /// Nothing here gives a default; what a flag returns when its setting is missing is up to the
    /// implementation.
    /// </summary>
    bool AiCoverGeneration { get; }
    bool AudioGeneration { get; }
    bool AzureSpeechAudioEnabled { get; }
    bool StoryAdsOptOut { get; }
    bool ImportedAttributionShown { get; }
    bool RohtextImporterEnabled { get; }
    /// <summary>
    /// RohtextStoriesVisible and RohtextStoriesSignedInOnly are separate members, so a caller that
    /// needs both conditions must read both.
    /// </summary>
    bool RohtextStoriesVisible { get; }
    bool RohtextStoriesSignedInOnly { get; }
    bool ImportedStoriesMonetized { get; }
    bool ImportedStoriesIndexable { get; }
    /// <summary>
    /// The four Seeded*Visible flags are read one by one, and none implies another at this level.
    /// </summary>
    bool SeededCommentsVisible { get; }
    bool SeededLikesVisible { get; }
    bool SeededFollowsVisible { get; }
    bool SeededAnalyticsVisible { get; }
    bool BotTrafficVisible { get; }
    bool E2eTrafficVisible { get; }
    bool UnverifiedTrafficVisible { get; }
    bool AnalyticsRollupEnabled { get; }
    bool MinorProtectionEnabled { get; }
    bool AuthorDemographicsEnabled { get; }
    bool PersonalizedHomeEnabled { get; }
    bool PersonalizedHomeDemographicEnabled { get; }
    bool EmailCampaignsEnabled { get; }
    bool ElevenLabsAudioEnabled { get; }
    bool ProfessionalSpeakersEnabled { get; }
    bool SeededSpeakersVisible { get; }
    bool ProfileAttributeAffinityEnabled { get; }
    bool ReadAlongEnabled { get; }
    bool VoiceCloningEnabled { get; }
    /// <summary>
    /// VoiceCloningEnabled, VoiceCloningIvcEnabled and VoiceCloningPvcEnabled are three separate
    /// members, and the interface does not make the latter two depend on the first.
    /// </summary>
    bool VoiceCloningIvcEnabled { get; }
    bool CreditsEnabled { get; }
    bool VoiceExtraClonesEnabled { get; }
    bool VoiceSharingEnabled { get; }
    bool VoiceCloningPvcEnabled { get; }
    bool OwnVoiceNarrationEnabled { get; }
    bool AudioExtraVersionsEnabled { get; }
    bool PseudonymsEnabled { get; }
    bool AuthorStoryDeletionEnabled { get; }
    bool HomeAudioRowEnabled { get; }
    bool AssistantEnabled { get; }
    bool HomeEndlessFeedEnabled { get; }
    bool HomeCatalogueEndpointEnabled { get; }
    bool IndexNowEnabled { get; }
    bool SerializedStories { get; }
    bool AnimatedBackgroundLight { get; }
    bool AnimatedBackgroundDark { get; }
    bool SeasonalThemesEnabled { get; }
    bool ReaderCustomizationEnabled { get; }
    bool AuthorTerminationNoticeEnabled { get; }
    bool ProfileEnrichmentEnabled { get; }
    /// <summary>
    /// The three voice-sample flags are declared apart, so as far as this contract goes each can be
    /// switched alone.
    /// </summary>
    bool VoiceSampleNoiseGateEnabled { get; }
    bool VoiceSampleFfmpegDenoiseEnabled { get; }
    bool VoiceSampleIsolationEnabled { get; }
    bool Trophies { get; }
    bool BlgAutoPublishEnabled { get; }
    bool CoverDesignerEnabled { get; }
    bool ShortLinksEnabled { get; }
    bool BlgSocialAiBlurbsEnabled { get; }
    bool BlgSocialAutoPostEnabled { get; }
    bool CategoryCoverSelectionEnabled { get; }
    bool DailyPromptPipelineEnabled { get; }
    bool DailyPromptEmailEnabled { get; }
    bool CatalogueCoverUpgradeEnabled { get; }
    bool InstalmentAutoNarrationEnabled { get; }
    bool BirthdayEmailEnabled { get; }
    bool StoryCardAgeBadgeEnabled { get; }
    bool SideNavAiLinkEnabled { get; }
    bool PushIdentityVerificationEnforced { get; }
    /// <summary>
    /// There is one tour flag per screen, so a new tour needs its own member here and in each
    /// implementation.
    /// </summary>
    bool OnboardingTourHomeEnabled { get; }
    bool OnboardingTourMyStoriesEnabled { get; }
    bool OnboardingTourWriteEnabled { get; }
    bool OnboardingTourReadEnabled { get; }
    bool OnboardingTourCoverDesignerEnabled { get; }
    bool OnboardingTourSettingsEnabled { get; }
    bool ContextualHelpEnabled { get; }
}
