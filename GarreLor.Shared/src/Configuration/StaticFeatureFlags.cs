/*
 * Gives IFeatureFlags a fixed set of values with no configuration or monitor behind it. Some flags
 * arrive as optional constructor parameters, each assigned once to a get-only property. The rest
 * are init-only properties set through an object initializer, for example new
 * StaticFeatureFlags(trophies: true) { ShortLinksEnabled = true }. Any flag not passed keeps the
 * default written here, which is declared in this class and not taken from FeatureFlagsOptions.
 * Because the class is sealed and its properties are not virtual, the only way to change a value
 * is to build another instance.
 */
namespace GarreLor.Shared.Configuration;

/// <summary>
/// A fixed <see cref="IFeatureFlags"/> value set at construction; its properties never
/// change afterwards.
/// </summary>
public sealed class StaticFeatureFlags : IFeatureFlags
{
    /// <summary>
    /// Every parameter is optional, and their order differs from the property order below: the 14th
    /// positional argument is minorProtectionEnabled, whereas the 14th property declared is
    /// SeededAnalyticsVisible. Pass values by name to avoid setting the wrong flag. Defaults are
    /// mixed; azureSpeechAudioEnabled, rohtextStoriesVisible and unverifiedTrafficVisible, among
    /// others, start true.
    /// </summary>
    public StaticFeatureFlags(
        bool aiCoverGeneration = false,
        bool audioGeneration = false,
        bool azureSpeechAudioEnabled = true,
        bool storyAdsOptOut = false,
        bool importedAttributionShown = true,
        bool rohtextImporterEnabled = false,
        bool rohtextStoriesVisible = true,
        bool rohtextStoriesSignedInOnly = false,
        bool importedStoriesMonetized = false,
        bool importedStoriesIndexable = false,
        bool seededCommentsVisible = false,
        bool seededLikesVisible = false,
        bool seededFollowsVisible = false,
        bool minorProtectionEnabled = false,
        bool authorDemographicsEnabled = true,
        bool personalizedHomeEnabled = true,
        bool personalizedHomeDemographicEnabled = true,
        bool profileAttributeAffinityEnabled = false,
        bool emailCampaignsEnabled = true,
        bool elevenLabsAudioEnabled = true,
        bool professionalSpeakersEnabled = true,
        bool seededSpeakersVisible = false,
        bool readAlongEnabled = true,
        bool voiceCloningEnabled = true,
        bool voiceCloningIvcEnabled = true,
        bool creditsEnabled = false,
        bool voiceExtraClonesEnabled = false,
        bool voiceSharingEnabled = false,
        bool voiceCloningPvcEnabled = false,
        bool ownVoiceNarrationEnabled = false,
        bool seededAnalyticsVisible = false,
        bool audioExtraVersionsEnabled = true,
        bool pseudonymsEnabled = true,
        bool authorStoryDeletionEnabled = true,
        bool homeAudioRowEnabled = true,
        bool assistantEnabled = true,
        bool homeEndlessFeedEnabled = true,
        bool indexNowEnabled = false,
        bool serializedStories = false,
        bool trophies = false,
        bool homeCatalogueEndpointEnabled = true,
        bool blgAutoPublishEnabled = false,
        bool botTrafficVisible = false,
        bool e2eTrafficVisible = false,
        bool unverifiedTrafficVisible = true,
        bool coverDesignerEnabled = false,
        bool categoryCoverSelectionEnabled = false,
        bool analyticsRollupEnabled = true)
    {
        // Each assignment below copies one parameter into its matching get-only property. These
        // properties can be set nowhere else, so a missing line here would leave that flag false
        // whatever argument was passed.
        AiCoverGeneration = aiCoverGeneration;
        AudioGeneration = audioGeneration;
        AzureSpeechAudioEnabled = azureSpeechAudioEnabled;
        StoryAdsOptOut = storyAdsOptOut;
        ImportedAttributionShown = importedAttributionShown;
        RohtextImporterEnabled = rohtextImporterEnabled;
        // Worked example with ResolveIncludeImported. The default (true) includes imported stories
        // for every viewer. Passing rohtextStoriesVisible: false and rohtextStoriesSignedInOnly:
        // true gives true when viewerIsSignedIn is true and false otherwise. Passing both as false
        // excludes imported stories for everyone.
        RohtextStoriesVisible = rohtextStoriesVisible;
        RohtextStoriesSignedInOnly = rohtextStoriesSignedInOnly;
        ImportedStoriesMonetized = importedStoriesMonetized;
        ImportedStoriesIndexable = importedStoriesIndexable;
        SeededCommentsVisible = seededCommentsVisible;
        SeededLikesVisible = seededLikesVisible;
        SeededFollowsVisible = seededFollowsVisible;
        MinorProtectionEnabled = minorProtectionEnabled;
        AuthorDemographicsEnabled = authorDemographicsEnabled;
        PersonalizedHomeEnabled = personalizedHomeEnabled;
        PersonalizedHomeDemographicEnabled = personalizedHomeDemographicEnabled;
        ProfileAttributeAffinityEnabled = profileAttributeAffinityEnabled;
        EmailCampaignsEnabled = emailCampaignsEnabled;
        ElevenLabsAudioEnabled = elevenLabsAudioEnabled;
        ProfessionalSpeakersEnabled = professionalSpeakersEnabled;
        SeededSpeakersVisible = seededSpeakersVisible;
        ReadAlongEnabled = readAlongEnabled;
        VoiceCloningEnabled = voiceCloningEnabled;
        VoiceCloningIvcEnabled = voiceCloningIvcEnabled;
        CreditsEnabled = creditsEnabled;
        VoiceExtraClonesEnabled = voiceExtraClonesEnabled;
        VoiceSharingEnabled = voiceSharingEnabled;
        VoiceCloningPvcEnabled = voiceCloningPvcEnabled;
        OwnVoiceNarrationEnabled = ownVoiceNarrationEnabled;
        // seededAnalyticsVisible is declared among the later parameters, after
        // ownVoiceNarrationEnabled, though its property sits with the other seeded flags.
        SeededAnalyticsVisible = seededAnalyticsVisible;
        AudioExtraVersionsEnabled = audioExtraVersionsEnabled;
        PseudonymsEnabled = pseudonymsEnabled;
        AuthorStoryDeletionEnabled = authorStoryDeletionEnabled;
        HomeAudioRowEnabled = homeAudioRowEnabled;
        AssistantEnabled = assistantEnabled;
        HomeEndlessFeedEnabled = homeEndlessFeedEnabled;
        HomeCatalogueEndpointEnabled = homeCatalogueEndpointEnabled;
        IndexNowEnabled = indexNowEnabled;
        SerializedStories = serializedStories;
        Trophies = trophies;
        BlgAutoPublishEnabled = blgAutoPublishEnabled;
        BotTrafficVisible = botTrafficVisible;
        E2eTrafficVisible = e2eTrafficVisible;
        // unverifiedTrafficVisible defaults to true while botTrafficVisible and e2eTrafficVisible
        // default to false, so among these three a default instance reports only
        // UnverifiedTrafficVisible as true.
        UnverifiedTrafficVisible = unverifiedTrafficVisible;
        CoverDesignerEnabled = coverDesignerEnabled;
        CategoryCoverSelectionEnabled = categoryCoverSelectionEnabled;
        // This is the last assignment. The init-only flags are not touched here; the object
        // initializer applies them after the constructor returns.
        AnalyticsRollupEnabled = analyticsRollupEnabled;
    }

    /// <summary>
    /// Get-only: the constructor assignment fixes the value, and there is no setter at all, not
    /// even init.
    /// </summary>
    public bool AiCoverGeneration { get; }
    public bool AudioGeneration { get; }
    public bool AzureSpeechAudioEnabled { get; }
    public bool StoryAdsOptOut { get; }
    public bool ImportedAttributionShown { get; }
    public bool RohtextImporterEnabled { get; }
    public bool RohtextStoriesVisible { get; }
    public bool RohtextStoriesSignedInOnly { get; }
    public bool ImportedStoriesMonetized { get; }
    public bool ImportedStoriesIndexable { get; }
    public bool SeededCommentsVisible { get; }
    public bool SeededLikesVisible { get; }
    public bool SeededFollowsVisible { get; }
    public bool SeededAnalyticsVisible { get; }
    public bool BotTrafficVisible { get; }
    public bool E2eTrafficVisible { get; }
    public bool UnverifiedTrafficVisible { get; }
    public bool AnalyticsRollupEnabled { get; }
    public bool MinorProtectionEnabled { get; }
    public bool AuthorDemographicsEnabled { get; }
    public bool PersonalizedHomeEnabled { get; }
    public bool PersonalizedHomeDemographicEnabled { get; }
    public bool ProfileAttributeAffinityEnabled { get; }
    public bool EmailCampaignsEnabled { get; }
    public bool ElevenLabsAudioEnabled { get; }
    public bool ProfessionalSpeakersEnabled { get; }
    public bool SeededSpeakersVisible { get; }
    public bool ReadAlongEnabled { get; }
    public bool VoiceCloningEnabled { get; }
    public bool VoiceCloningIvcEnabled { get; }
    public bool CreditsEnabled { get; }
    public bool VoiceExtraClonesEnabled { get; }
    public bool VoiceSharingEnabled { get; }
    public bool VoiceCloningPvcEnabled { get; }
    public bool OwnVoiceNarrationEnabled { get; }
    public bool AudioExtraVersionsEnabled { get; }
    public bool PseudonymsEnabled { get; }
    public bool AuthorStoryDeletionEnabled { get; }
    public bool HomeAudioRowEnabled { get; }
    public bool AssistantEnabled { get; }
    public bool HomeEndlessFeedEnabled { get; }
    public bool HomeCatalogueEndpointEnabled { get; }
    public bool IndexNowEnabled { get; }
    public bool SerializedStories { get; }
    /// <summary>
    /// Init-only and not a constructor parameter: the value can be set only in an object
    /// initializer at creation, and it is false unless one is given.
    /// </summary>
    public bool AuthorTerminationNoticeEnabled { get; init; }
    /// <summary>
    /// Unlike most init-only flags, this one starts true, so an initializer must set it to false
    /// explicitly to turn it off. The same holds for the other init-only properties written with =
    /// true.
    /// </summary>
    public bool AnimatedBackgroundLight { get; init; } = true;
    public bool AnimatedBackgroundDark { get; init; } = true;
    public bool SeasonalThemesEnabled { get; init; } = true;
    public bool ReaderCustomizationEnabled { get; init; } = true;
    public bool ProfileEnrichmentEnabled { get; init; } = true;
    /// <summary>
    /// The three voice-sample flags default to false, so a default instance has all of them off.
    /// </summary>
    public bool VoiceSampleNoiseGateEnabled { get; init; }
    public bool VoiceSampleFfmpegDenoiseEnabled { get; init; }
    public bool VoiceSampleIsolationEnabled { get; init; }
    public bool Trophies { get; }
    public bool BlgAutoPublishEnabled { get; }
    public bool CoverDesignerEnabled { get; }
    public bool ShortLinksEnabled { get; init; }
    public bool BlgSocialAiBlurbsEnabled { get; init; }
    public bool BlgSocialAutoPostEnabled { get; init; }
    public bool CategoryCoverSelectionEnabled { get; }
    public bool DailyPromptPipelineEnabled { get; init; }
    public bool DailyPromptEmailEnabled { get; init; }
    /// <summary>
    /// Defaults to true, as does InstalmentAutoNarrationEnabled below.
    /// </summary>
    public bool CatalogueCoverUpgradeEnabled { get; init; } = true;
    public bool InstalmentAutoNarrationEnabled { get; init; } = true;
    public bool BirthdayEmailEnabled { get; init; }
    public bool StoryCardAgeBadgeEnabled { get; init; }
    public bool SideNavAiLinkEnabled { get; init; }
    public bool PushIdentityVerificationEnforced { get; init; }
    public bool OnboardingTourHomeEnabled { get; init; }
    public bool OnboardingTourMyStoriesEnabled { get; init; }
    public bool OnboardingTourWriteEnabled { get; init; }
    public bool OnboardingTourReadEnabled { get; init; }
    public bool OnboardingTourCoverDesignerEnabled { get; init; }
    public bool OnboardingTourSettingsEnabled { get; init; }
    /// <summary>
    /// A default instance returns false here, as it does for every init-only property without an
    /// explicit = true.
    /// </summary>
    public bool ContextualHelpEnabled { get; init; }
}
