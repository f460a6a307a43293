/*
 * Serves the app's on/off switches through IFeatureFlags, taken from the "FeatureFlags"
 * configuration section. AddGarreLorFeatureFlags binds that section to FeatureFlagsOptions and
 * registers FeatureFlags as the singleton implementation, so it must run during service
 * registration before anything resolves IFeatureFlags. Each property getter goes to the options
 * monitor on every access and returns one field of the current FeatureFlagsOptions, and the class
 * itself caches nothing. Properties marked virtual can be overridden by a derived class, while the
 * non-virtual ones always return the bound option value.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace GarreLor.Shared.Configuration;

/// <summary>
/// Live singleton behind <see cref="IFeatureFlags"/>. Every property reads
/// <see cref="FeatureFlagsOptions"/> fresh off <see cref="IOptionsMonitor{TOptions}"/>, so a configuration
/// reload is live — no restart.
/// </summary>
public class FeatureFlags : IFeatureFlags
{
    /// <summary>
    /// The only state the class holds. Keeping the monitor rather than a FeatureFlagsOptions
    /// snapshot is what lets each read see the latest bound values. As a result, two flags read one
    /// after the other come from separate CurrentValue reads and are not guaranteed to reflect the
    /// same configuration version.
    /// </summary>
    private readonly IOptionsMonitor<FeatureFlagsOptions> _options;

    /// <summary>
    /// Receives the monitor that the Configure call in AddGarreLorFeatureFlags makes resolvable.
    /// The constructor reads no option values.
    /// </summary>
    public FeatureFlags(IOptionsMonitor<FeatureFlagsOptions> options)
    {
        _options = options;
    }

    /// <summary>
    /// This is the pattern for every property below: one CurrentValue lookup per call, returning
    /// that field unchanged, so code that tests many flags does one lookup for each.
    /// </summary>
    public bool AiCoverGeneration => _options.CurrentValue.AiCoverGeneration;
    public bool AudioGeneration => _options.CurrentValue.AudioGeneration;
    public bool AzureSpeechAudioEnabled => _options.CurrentValue.AzureSpeechAudioEnabled;
    public bool StoryAdsOptOut => _options.CurrentValue.StoryAdsOptOut;
    public bool ImportedAttributionShown => _options.CurrentValue.ImportedAttributionShown;
    public bool RohtextImporterEnabled => _options.CurrentValue.RohtextImporterEnabled;
    /// <summary>
    /// ResolveIncludeImported returns true for every viewer when this is true, whatever
    /// RohtextStoriesSignedInOnly says.
    /// </summary>
    public bool RohtextStoriesVisible => _options.CurrentValue.RohtextStoriesVisible;
    /// <summary>
    /// ResolveIncludeImported consults this only when RohtextStoriesVisible is false; then true
    /// here includes imported stories for signed-in viewers only.
    /// </summary>
    public bool RohtextStoriesSignedInOnly => _options.CurrentValue.RohtextStoriesSignedInOnly;
    public bool ImportedStoriesMonetized => _options.CurrentValue.ImportedStoriesMonetized;
    public bool ImportedStoriesIndexable => _options.CurrentValue.ImportedStoriesIndexable;
    public bool SeededCommentsVisible => _options.CurrentValue.SeededCommentsVisible;
    public bool SeededLikesVisible => _options.CurrentValue.SeededLikesVisible;
    public bool SeededFollowsVisible => _options.CurrentValue.SeededFollowsVisible;
    public bool SeededAnalyticsVisible => _options.CurrentValue.SeededAnalyticsVisible;
    public bool BotTrafficVisible => _options.CurrentValue.BotTrafficVisible;
    public bool E2eTrafficVisible => _options.CurrentValue.E2eTrafficVisible;
    public bool UnverifiedTrafficVisible => _options.CurrentValue.UnverifiedTrafficVisible;
    public bool AnalyticsRollupEnabled => _options.CurrentValue.AnalyticsRollupEnabled;
    public bool MinorProtectionEnabled => _options.CurrentValue.MinorProtectionEnabled;
    public bool AuthorDemographicsEnabled => _options.CurrentValue.AuthorDemographicsEnabled;
    public bool PersonalizedHomeEnabled => _options.CurrentValue.PersonalizedHomeEnabled;
    public bool PersonalizedHomeDemographicEnabled => _options.CurrentValue.PersonalizedHomeDemographicEnabled;
    public bool EmailCampaignsEnabled => _options.CurrentValue.EmailCampaignsEnabled;
    public bool ElevenLabsAudioEnabled => _options.CurrentValue.ElevenLabsAudioEnabled;
    public bool ProfessionalSpeakersEnabled => _options.CurrentValue.ProfessionalSpeakersEnabled;
    public bool SeededSpeakersVisible => _options.CurrentValue.SeededSpeakersVisible;
    public bool ProfileAttributeAffinityEnabled => _options.CurrentValue.ProfileAttributeAffinityEnabled;
    public bool ReadAlongEnabled => _options.CurrentValue.ReadAlongEnabled;
    /// <summary>
    /// Virtual, so a subclass may override this getter to return its own value; the non-virtual
    /// flags cannot be changed that way.
    /// </summary>
    public virtual bool VoiceCloningEnabled => _options.CurrentValue.VoiceCloningEnabled;
    public bool VoiceCloningIvcEnabled => _options.CurrentValue.VoiceCloningIvcEnabled;
    public virtual bool CreditsEnabled => _options.CurrentValue.CreditsEnabled;
    public bool VoiceExtraClonesEnabled => _options.CurrentValue.VoiceExtraClonesEnabled;
    public bool VoiceSharingEnabled => _options.CurrentValue.VoiceSharingEnabled;
    public bool VoiceCloningPvcEnabled => _options.CurrentValue.VoiceCloningPvcEnabled;
    public bool OwnVoiceNarrationEnabled => _options.CurrentValue.OwnVoiceNarrationEnabled;
    public bool AudioExtraVersionsEnabled => _options.CurrentValue.AudioExtraVersionsEnabled;
    public bool PseudonymsEnabled => _options.CurrentValue.PseudonymsEnabled;
    public bool AuthorStoryDeletionEnabled => _options.CurrentValue.AuthorStoryDeletionEnabled;
    public bool HomeAudioRowEnabled => _options.CurrentValue.HomeAudioRowEnabled;
    public virtual bool AssistantEnabled => _options.CurrentValue.AssistantEnabled;
    public bool HomeEndlessFeedEnabled => _options.CurrentValue.HomeEndlessFeedEnabled;
    public virtual bool HomeCatalogueEndpointEnabled => _options.CurrentValue.HomeCatalogueEndpointEnabled;
    public bool IndexNowEnabled => _options.CurrentValue.IndexNowEnabled;
    public virtual bool SerializedStories => _options.CurrentValue.SerializedStories;
    public virtual bool AnimatedBackgroundLight => _options.CurrentValue.AnimatedBackgroundLight;
    public virtual bool AnimatedBackgroundDark => _options.CurrentValue.AnimatedBackgroundDark;
    public virtual bool SeasonalThemesEnabled => _options.CurrentValue.SeasonalThemesEnabled;
    public virtual bool ReaderCustomizationEnabled => _options.CurrentValue.ReaderCustomizationEnabled;
    public bool AuthorTerminationNoticeEnabled => _options.CurrentValue.AuthorTerminationNoticeEnabled;
    public virtual bool ProfileEnrichmentEnabled => _options.CurrentValue.ProfileEnrichmentEnabled;
    public virtual bool VoiceSampleNoiseGateEnabled => _options.CurrentValue.VoiceSampleNoiseGateEnabled;
    public virtual bool VoiceSampleFfmpegDenoiseEnabled => _options.CurrentValue.VoiceSampleFfmpegDenoiseEnabled;
    public virtual bool VoiceSampleIsolationEnabled => _options.CurrentValue.VoiceSampleIsolationEnabled;
    public virtual bool Trophies => _options.CurrentValue.Trophies;
    public virtual bool BlgAutoPublishEnabled => _options.CurrentValue.BlgAutoPublishEnabled;
    public virtual bool CoverDesignerEnabled => _options.CurrentValue.CoverDesignerEnabled;
    public bool ShortLinksEnabled => _options.CurrentValue.ShortLinksEnabled;
    public bool BlgSocialAiBlurbsEnabled => _options.CurrentValue.BlgSocialAiBlurbsEnabled;
    public bool BlgSocialAutoPostEnabled => _options.CurrentValue.BlgSocialAutoPostEnabled;
    public virtual bool CategoryCoverSelectionEnabled => _options.CurrentValue.CategoryCoverSelectionEnabled;
    public bool DailyPromptPipelineEnabled => _options.CurrentValue.DailyPromptPipelineEnabled;
    public bool DailyPromptEmailEnabled => _options.CurrentValue.DailyPromptEmailEnabled;
    public bool CatalogueCoverUpgradeEnabled => _options.CurrentValue.CatalogueCoverUpgradeEnabled;
    public bool InstalmentAutoNarrationEnabled => _options.CurrentValue.InstalmentAutoNarrationEnabled;
    public bool BirthdayEmailEnabled => _options.CurrentValue.BirthdayEmailEnabled;
    public virtual bool StoryCardAgeBadgeEnabled => _options.CurrentValue.StoryCardAgeBadgeEnabled;
    public virtual bool SideNavAiLinkEnabled => _options.CurrentValue.SideNavAiLinkEnabled;
    public virtual bool PushIdentityVerificationEnforced => _options.CurrentValue.PushIdentityVerificationEnforced;
    public virtual bool OnboardingTourHomeEnabled => _options.CurrentValue.OnboardingTourHomeEnabled;
    public virtual bool OnboardingTourMyStoriesEnabled => _options.CurrentValue.OnboardingTourMyStoriesEnabled;
    public virtual bool OnboardingTourWriteEnabled => _options.CurrentValue.OnboardingTourWriteEnabled;
    public virtual bool OnboardingTourReadEnabled => _options.CurrentValue.OnboardingTourReadEnabled;
    public virtual bool OnboardingTourCoverDesignerEnabled => _options.CurrentValue.OnboardingTourCoverDesignerEnabled;
    public virtual bool OnboardingTourSettingsEnabled => _options.CurrentValue.OnboardingTourSettingsEnabled;
    public virtual bool ContextualHelpEnabled => _options.CurrentValue.ContextualHelpEnabled;
}

public static class FeatureFlagsExtensions
{
    /// <summary>
    /// Registers the options binding and the IFeatureFlags singleton on services, then returns the
    /// same collection so calls can be chained. The configuration passed in must be one that has
    /// "FeatureFlags" as a direct child section.
    /// </summary>
    public static IServiceCollection AddGarreLorFeatureFlags(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // GetSection never returns null. If no "FeatureFlags" section exists, the binder has
        // nothing to apply and every flag keeps the default declared on FeatureFlagsOptions. Keys
        // are bound by property name, so a misspelt key is ignored rather than reported.
        services.Configure<FeatureFlagsOptions>(configuration.GetSection("FeatureFlags"));
        // A singleton lifetime fits this class because its only state is the monitor, and
        // IOptionsMonitor is itself registered as a singleton; the values still track the current
        // options on each read.
        services.AddSingleton<IFeatureFlags, FeatureFlags>();
        return services;
    }
}
