namespace GarreLor.Shared.DTOs;

/// <summary>
/// Immutable snapshot. Every flag not set in an initializer keeps the default shown here. Most
/// flags default to true, so an absent value reads as on. Record equality compares every property.
/// The dictionary and collection properties compare by reference, so two snapshots with equal
/// contents but separate dictionary instances are not equal.
/// </summary>
public sealed record RuntimeFlagsSnapshotDto
{
    /// <summary>
    /// ComingSoonMode, MaintenanceMode and TesterPanelEnabled carry no initializer, so they default
    /// to false. This differs from the true-by-default flags that follow.
    /// </summary>
    public bool ComingSoonMode { get; init; }

    public bool MaintenanceMode { get; init; }

    public bool TesterPanelEnabled { get; init; }

    /// <summary>
    /// From here on, flags default to true unless marked otherwise. An instance built without
    /// setting them has these features on.
    /// </summary>
    public bool AiCoverGeneration { get; init; } = true;

    public bool AudioGeneration { get; init; } = true;

    public bool AzureSpeechAudioEnabled { get; init; } = true;

    public bool StoryAdsOptOut { get; init; } = true;

    public bool RevenueShareEnabled { get; init; } = true;

    /// <summary>
    /// The revenue-share capture, reconciliation, payout and tax-reporting flags are separate
    /// values. Each one defaults to true whatever RevenueShareEnabled holds.
    /// </summary>
    public bool RevenueShareCapture { get; init; } = true;

    public bool RevenueShareReconciliation { get; init; } = true;

    public bool RevenueSharePayout { get; init; } = true;

    public bool RevenueShareTaxReporting { get; init; } = true;

    public bool ImportedAttributionShown { get; init; } = true;

    public bool RohtextImporterEnabled { get; init; } = true;

    public bool RohtextStoriesVisible { get; init; } = true;

    /// <summary>
    /// Defaults to true independently of RohtextStoriesVisible. Both are separate values in the
    /// snapshot, and neither sets the other.
    /// </summary>
    public bool RohtextStoriesSignedInOnly { get; init; } = true;

    public bool ImportedStoriesMonetized { get; init; } = true;

    public bool ImportedStoriesIndexable { get; init; } = true;

    public bool InstagramLinkInBioEnabled { get; init; } = true;

    public bool SocialExtraStoriesEnabled { get; init; } = true;

    public bool TestModeBannerEnabled { get; init; } = true;

    public bool SeededCommentsVisible { get; init; } = true;

    /// <summary>
    /// Whether seeded system-account LIKES are counted by the engagement
    /// read-API (story engagement summaries + trending). Defaults to
    /// <c>true</c>.
    /// </summary>
    public bool SeededLikesVisible { get; init; } = true;

    /// <summary>
    /// Whether seeded FOLLOW relations are counted in follower/following counts.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool SeededFollowsVisible { get; init; } = true;

    /// <summary>
    /// Defaults to true independently of the Seeded*Visible flags. Each flag is a separate value
    /// here, and none is derived from another.
    /// </summary>
    public bool SeededSocialGraphEnabled { get; init; } = true;

    /// <summary>
    /// Whether seeded views/likes/shares feed the analytics read endpoints
    /// (story + author analytics). Defaults to <c>true</c>.
    /// </summary>
    public bool SeededAnalyticsVisible { get; init; } = true;

    public bool BotTrafficVisible { get; init; } = true;

    public bool E2eTrafficVisible { get; init; } = true;

    public bool UnverifiedTrafficVisible { get; init; } = true;

    public bool AnalyticsRollupEnabled { get; init; } = true;

    public bool MinorProtectionEnabled { get; init; } = true;

    public bool AuthorDemographicsEnabled { get; init; } = true;

    public bool PersonalizedHomeEnabled { get; init; } = true;

    public bool PersonalizedHomeDemographicEnabled { get; init; } = true;

    public bool EmailCampaignsEnabled { get; init; } = true;

    public bool ElevenLabsAudioEnabled { get; init; } = true;

    public bool ProfessionalSpeakersEnabled { get; init; } = true;

    public bool SeededSpeakersVisible { get; init; } = true;

    public bool ProfileAttributeAffinityEnabled { get; init; } = true;

    public bool ReadAlongEnabled { get; init; } = true;

    public bool VoiceCloningEnabled { get; init; } = true;

    public bool VoiceCloningIvcEnabled { get; init; } = true;

    public bool CreditsEnabled { get; init; } = true;

    public bool VoiceExtraClonesEnabled { get; init; } = true;

    public bool VoiceSharingEnabled { get; init; } = true;

    public bool VoiceCloningPvcEnabled { get; init; } = true;

    public bool OwnVoiceNarrationEnabled { get; init; } = true;

    public bool AudioExtraVersionsEnabled { get; init; } = true;

    public bool PseudonymsEnabled { get; init; } = true;

    public bool AuthorStoryDeletionEnabled { get; init; } = true;

    public bool HomeAudioRowEnabled { get; init; } =
        true;

    public bool AssistantEnabled { get; init; } = true;

    public bool HomeEndlessFeedEnabled { get; init; } = true;

    public bool HomeCatalogueEndpointEnabled { get; init; } =
        true;

    public bool MobileAdsEnabled { get; init; } = true;

    public bool OfflineAuthoringEnabled { get; init; } = true;

    public bool IndexNowEnabled { get; init; } = true;

    public bool SerializedStories { get; init; } = true;

    public bool McpWritesEnabled { get; init; } = true;

    public bool McpModerationEnabled { get; init; } = true;

    public bool McpConfigEnabled { get; init; } = true;

    public bool McpMarketingEnabled { get; init; } = true;

    public bool McpContentEnabled { get; init; } = true;

    public bool McpLegalEnabled { get; init; } = true;

    public bool McpSupportEnabled { get; init; } = true;

    public bool McpFinanceEnabled { get; init; } = true;

    public bool McpUsersEnabled { get; init; } = true;

    public bool AnimatedBackgroundLight { get; init; } = true;

    public bool AnimatedBackgroundDark { get; init; } = true;

    public bool SeasonalThemesEnabled { get; init; } = true;

    public bool StoreReviewPromptAndroid { get; init; } = true;

    public bool StoreReviewPromptIos { get; init; } = true;

    public bool StoreReviewPromptMac { get; init; } = true;

    public bool StoreReviewPromptWindows { get; init; } = true;

    public bool AppWebAdsWindows { get; init; } = true;

    public bool AppWebAdsMac { get; init; } = true;

    public bool AppWebAdsAndroid { get; init; } = true;

    public bool AppWebAdsIos { get; init; } = true;

    public bool StoreAgeSignals { get; init; } = true;

    public bool SocialAiCaptionsEnabled { get; init; } = true;

    public bool ReaderCustomizationEnabled { get; init; } = true;

    public bool AuthorTerminationNoticeEnabled { get; init; } = true;

    public bool ProfileEnrichmentEnabled { get; init; } = true;

    public bool VoiceSampleNoiseGateEnabled { get; init; } = true;

    /// <summary>
    /// Defaults to false, unlike the neighbouring noise-gate flag. Only the noise gate is on for
    /// voice samples unless this is set.
    /// </summary>
    public bool VoiceSampleFfmpegDenoiseEnabled { get; init; } = false;

    /// <summary>
    /// Defaults to false. Isolation stays off unless set explicitly.
    /// </summary>
    public bool VoiceSampleIsolationEnabled { get; init; } = false;

    /// <summary>
    /// Defaults to true, like the other feature flags.
    /// </summary>
    public bool Trophies { get; init; } = true;

    public bool BlgAutoPublishEnabled { get; init; } = true;

    public bool CoverDesignerEnabled { get; init; } = true;

    public bool CategoryCoverSelectionEnabled { get; init; } = true;

    /// <summary>
    /// Version string for the currently shipped release of the platform.
    /// </summary>
    public string CurrentReleaseVersion { get; init; } = "1.5.0";

    /// <summary>
    /// Latest store version per platform.
    /// </summary>
    public IReadOnlyDictionary<string, string> LatestStoreVersions { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// Store download URL per platform.
    /// </summary>
    public IReadOnlyDictionary<string, string> MobileStoreUrls { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// True by default. The flags after the version properties follow the same true-by-default rule
    /// as those before them.
    /// </summary>
    public bool ShortLinksEnabled { get; init; } = true;

    public bool BlgSocialAiBlurbsEnabled { get; init; } = true;

    public bool BlgSocialAutoPostEnabled { get; init; } = true;

    public bool DailyPromptPipelineEnabled { get; init; } = true;

    public bool DailyPromptEmailEnabled { get; init; } = true;

    public bool CatalogueCoverUpgradeEnabled { get; init; } = true;

    public bool InstalmentAutoNarrationEnabled { get; init; } = true;

    public bool BirthdayEmailEnabled { get; init; } = true;

    public bool StoryCardAgeBadgeEnabled { get; init; } = true;

    public bool SideNavAiLinkEnabled { get; init; } = true;

    public bool PushIdentityVerificationEnforced { get; init; } = true;

    public bool OnboardingTourHomeEnabled { get; init; } = true;

    public bool OnboardingTourMyStoriesEnabled { get; init; } = true;

    public bool OnboardingTourWriteEnabled { get; init; } = true;

    public bool OnboardingTourReadEnabled { get; init; } = true;

    public bool OnboardingTourCoverDesignerEnabled { get; init; } = true;

    public bool OnboardingTourSettingsEnabled { get; init; } = true;

    public bool ContextualHelpEnabled { get; init; } = true;

    /// <summary>
    /// Defaults to false, so the probe is off unless a snapshot sets it.
    /// </summary>
    public bool E2eAuditProbe { get; init; } = false;

    /// <summary>
    /// Whether the weekly blog writer may invent an earnings/DAU figure
    /// (default OFF).
    /// </summary>
    public bool BlgEarningsFigure { get; init; } = false;

    /// <summary>
    /// Whether the weekly blog writer may attribute a quote to a real named
    /// person/publisher (default OFF).
    /// </summary>
    public bool BlgInventedTestimonial { get; init; } = false;

    /// <summary>
    /// Whether the weekly blog writer may claim subscriber counts/app ratings
    /// (default OFF).
    /// </summary>
    public bool BlgScaleClaim { get; init; } = false;

    /// <summary>
    /// Defaults to false, like the other Blg flags in this block. Each one stays off unless a
    /// snapshot sets it explicitly.
    /// </summary>
    public bool BlgLanguagePrefix { get; init; } = false;

    /// <summary>
    /// Whether an escaped-HTML body garble may auto-repair in place (default OFF).
    /// </summary>
    public bool BlgEscapedHtml { get; init; } = false;

    /// <summary>
    /// Whether the H1-in-body render defect may auto-repair in place
    /// (default OFF).
    /// </summary>
    public bool BlgH1InBody { get; init; } = false;

    /// <summary>
    /// Whether the duplicate-cover detector may auto-regenerate
    /// (default OFF).
    /// </summary>
    public bool BlgDuplicateCover { get; init; } = false;

    /// <summary>
    /// Keys that had no seeded value and are therefore preview-only.
    /// </summary>
    public IReadOnlyCollection<string> PreviewOnlyKeys { get; init; } = Array.Empty<string>();

    /// <summary>
    /// True when <paramref name="key"/> is in <see cref="PreviewOnlyKeys"/>
    /// (case-insensitive).
    /// </summary>
    public bool IsPreviewOnly(string key) =>
        PreviewOnlyKeys.Contains(key, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Set to DateTime.UtcNow when each instance is constructed, unless an initializer supplies it.
    /// Because of this, two snapshots built a moment apart with identical flags are not equal. A
    /// copy made with a "with" expression keeps the source's timestamp, not the copy time.
    /// </summary>
    public DateTime SnapshotAt { get; init; } = DateTime.UtcNow;
}
