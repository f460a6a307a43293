namespace GarreLor.Shared.Configuration;

/// <summary>
/// A flag with no initializer defaults to false, so a key missing from configuration leaves that
/// feature off. A flag initialized to true stays on unless configuration sets it to false.
/// </summary>
public sealed class FeatureFlagsOptions
{
    public const string SectionName = "FeatureFlags";

    /// <summary>
    /// Defaults off.
    /// </summary>
    public bool StoryAdsOptOut { get; set; }

    /// <summary>
    /// Opted-in story bodies legitimately carry a third party's attribution. This only gates
    /// <c>AttributionFlagger.ImportedAttribution</c>, the moderation cue an admin fixes once
    /// and which otherwise alerts on every import.
    /// </summary>
    public bool ImportedAttributionShown { get; set; }

    /// <summary>
    /// Defaults on. Configuration must set it to false to turn it off.
    /// </summary>
    public bool AiCoverGeneration { get; set; } = true;

    public bool AudioGeneration { get; set; } = true;
    public bool AzureSpeechAudioEnabled { get; set; } = true;
    /// <summary>
    /// The Rohtext importer defaults off, while Rohtext stories default to visible and not
    /// restricted to signed-in readers.
    /// </summary>
    public bool RohtextImporterEnabled { get; set; }
    public bool RohtextStoriesSignedInOnly { get; set; }
    public bool RohtextStoriesVisible { get; set; } = true;

    /// <summary>
    /// These three default on.
    /// </summary>
    public bool AnalyticsRollupEnabled { get; set; } = true;
    public bool AuthorDemographicsEnabled { get; set; } = true;
    public bool PersonalizedHomeEnabled { get; set; } = true;

    /// <summary>
    /// Imported stories are neither monetized nor indexable unless these are set.
    /// </summary>
    public bool ImportedStoriesMonetized { get; set; }

    public bool ImportedStoriesIndexable { get; set; }

    /// <summary>
    /// Defaults on even though the demographic-related flags elsewhere in the class default off.
    /// </summary>
    public bool PersonalizedHomeDemographicEnabled { get; set; } = true;
    public bool ElevenLabsAudioEnabled { get; set; } = true;
    public bool ProfessionalSpeakersEnabled { get; set; } = true;

    /// <summary>
    /// The seeded-data visibility flags all default off, so seeded comments, likes, follows and
    /// analytics stay hidden unless configured.
    /// </summary>
    public bool SeededCommentsVisible { get; set; }
    public bool SeededLikesVisible { get; set; }
    public bool SeededFollowsVisible { get; set; }
    public bool SeededAnalyticsVisible { get; set; }

    /// <summary>
    /// Show bot/scraper-classified readers on our own reads charts. Scraper reads are real operational traffic,
    /// so they stay in OUR charts and are only separable, not excluded. False by default: our own charts reflect humans.
    /// </summary>
    public bool BotTrafficVisible { get; set; }

    /// <summary>Show Playwright/CI test-run projects on our own reads charts. Meant for staging and local-dev, where the e2e suite's traffic is an intentional test signal.</summary>
    public bool E2eTrafficVisible { get; set; }

    /// <summary>Show events no filter rule has classified yet (bot-probable, confidence below 1.0). A transitional setting: the filter is the rule of record and this is an escape hatch, not a second source of truth.</summary>
    public bool UnverifiedTrafficVisible { get; set; }

    /// <summary>
    /// Minor-protection layer (age attestation, family-link guard,
    /// AI disclaimer link, visual age-rating badge, moderation LLM content-age
    /// tier). Master switch for the whole layer; when off, signup keeps its
    /// pre-launch shape and no attestation / family-link / age-tier code runs.
    /// </summary>
    public bool MinorProtectionEnabled { get; set; }

    /// <summary>
    /// Follow-on email campaigns: new-chapter and new-story notifications.
    /// Only the <i>follow-on</i> triggers — the DSAR receipt and the DSAR
    /// completion confirmation always send. When off, both handlers ack and
    /// do nothing; they never go through <c>SendIfPermittedAsync</c> (which
    /// would unsubscribe users who never asked to stop).
    /// </summary>
    public bool EmailCampaignsEnabled { get; set; }

    /// <summary>
    /// Defaults off, like the other seeded-visibility flags.
    /// </summary>
    public bool SeededSpeakersVisible { get; set; }
    /// <summary>
    /// Defaults off.
    /// </summary>
    public bool ProfileAttributeAffinityEnabled { get; set; }

    /// <summary>Content-age badge on reader story cards. Signed-in readers with the flag on see a small badge on cards whose <c>Story.AgeRating</c> is set (<c>Family</c> / <c>Teen</c> / <c>Adult</c>). The badge never renders for a story with <c>AgeRating = Unrated</c>, regardless of flag state — category guessing is explicitly discouraged.</summary>
    public bool StoryCardAgeBadgeEnabled { get; set; }

    /// <summary>Side-nav AI affordance. When on, the signed-in reader's Ask-my-AI link renders in the side nav with a one-time discovery tooltip (default OFF — flag unset = old nav); when off, the link stays off the side nav.</summary>
    public bool SideNavAiLinkEnabled { get; set; }

    /// <summary>Push identity verification at signup. When on, <c>RegisterUser</c> gates every new push-guest account on a hostile-signal check <c>step 0</c>, which hard-rejects (409 <c>push-account-exists</c>) an attempt that converges on an attribution the flag-off path silently DE-DUPLICATES into the existing account — the path a network attacker forging a transaction blob needs.
    /// Deliberately default OFF and NOT yet verified against a real transaction blob: the StoreKit / Play decode is the one piece that cannot be exercised locally. Enabling it without that pass would (a) fail genuine signups, and (b) move the dedup decision onto path-controlled headers — see <c>PushIdentityVerifier</c>.
    /// Enable per environment, on staging first.</summary>
    public bool PushIdentityVerificationEnforced { get; set; }

    /// <summary>First-party onboarding tour, home page section. An admin
    /// kill-switch: when off, nothing on the page references /wwwroot/js/onboarding.js
    /// (the tour script) and the [data-tour] stops do not render.
    /// Per-page so onboarding flags roll out / roll back independently.</summary>
    public bool OnboardingTourHomeEnabled { get; set; }

    /// <summary>Tour section: author — My Stories page. Admin kill-switch.</summary>
    public bool OnboardingTourMyStoriesEnabled { get; set; }

    /// <summary>Tour section: author — Write page. Admin kill-switch.</summary>
    public bool OnboardingTourWriteEnabled { get; set; }

    /// <summary>Tour section: the reader page (story reader). Admin kill-switch.</summary>
    public bool OnboardingTourReadEnabled { get; set; }

    /// <summary>Tour section: author — Cover Designer page. Admin kill-switch.</summary>
    public bool OnboardingTourCoverDesignerEnabled { get; set; }

    /// <summary>Tour section: account Settings page. Admin kill-switch.</summary>
    public bool OnboardingTourSettingsEnabled { get; set; }

    /// <summary>Full-page contextual help modals (WCAG 3.3.5 AAA reading level). Admin kill-switch.</summary>
    public bool ContextualHelpEnabled { get; set; }

    /// <summary>Admin master switch for PVC (consent + evaluate). Off → no voice is verified/evaluated. The author page holds it disabled with a "coming soon" note.</summary>
    public bool VoiceCloningPvcEnabled { get; set; }

    /// <summary>IndexNow launch path for Bing/Yandex/Seznam/Naver (Google = robots.txt + sitemap.xml only).</summary>
    public bool IndexNowEnabled { get; set; }

    /// <summary>The parsed serialized-stories path (serialized reader, SSML synthesis, untagged-dialogue import guard, the directed-tag renderer switch). Off everywhere it stays the previous path.</summary>
    public bool SerializedStories { get; set; }

    /// <summary>The author-termination 30-day notice + cure workflow
    /// (notice issued at abuse paths 2/3, in-app banner, at-risk moderation cue).
    /// Off → terminations are immediate and banner-free, exactly as before.</summary>
    public bool AuthorTerminationNoticeEnabled { get; set; }

    /// <summary>Noise gate on the voice-sample upload.
    /// OFF → samples upload and analyse exactly as they always have.</summary>
    public bool VoiceSampleNoiseGateEnabled { get; set; }

    /// <summary>The server-side ffmpeg denoise step, for
    /// samples recorded with the browser's built-in suppression off. The gate
    /// is evaluated against the FINAL served bytes either way.</summary>
    public bool VoiceSampleFfmpegDenoiseEnabled { get; set; }

    /// <summary>Azure vocal isolation for voices that FAIL the
    /// gate. OFF by default, and gated on <see cref="VoiceSampleNoiseGateEnabled"/>:
    /// isolation without the gate has nothing to key off.</summary>
    public bool VoiceSampleIsolationEnabled { get; set; }

    /// <summary>The gamification layer: per-category trophies
    /// awarded as covers publish. Admin kill-switch: off → no
    /// trophies are awarded (evaluation + backfill + eligibility badge) and
    /// the /api/v1/trophies surface returns empty.</summary>
    public bool Trophies { get; set; }

    /// <summary>Autonomously generate the next day's blog post once the active+Live public-domain backlog falls below the buffer target. OFF → no autonomous enqueue; the explicit <c>POST /api/v1/blog/generate</c> trigger still works.</summary>
    public bool BlgAutoPublishEnabled { get; set; }

    /// <summary>Admin kill-switch for the
    /// author-facing Create-Cover designer. When off, the scene-cover endpoints
    /// return 404 and the route redirects home; upload / generate / set still
    /// behave exactly as before.</summary>
    public bool CoverDesignerEnabled { get; set; }

    /// <summary>Admin kill-switch for short links on per-story
    /// affiliate cards. Off → no short links anywhere; cards resolve to merchant
    /// URLs. Only ever set for staging/local-dev — never in production config
    /// without counsel sign-off.</summary>
    public bool ShortLinksEnabled { get; set; }

    /// <summary>Admin master switch for automatic social posting on Live blog-post publish. Default OFF.</summary>
    public bool BlgSocialAutoPostEnabled { get; set; }

    /// <summary>Admin kill-switch for AI blurb generation on the social channels. When OFF, the SocialPost publisher skips the per-platform IBlurbGeneratorService dispatch entirely and uses the static per-platform default template (linking to /blog) — preferred short-circuit when Claude/OpenAI are unavailable. Independent of BlgSocialAutoPostEnabled so the blurb queue can be rolled forward/back without disabling auto-publish.</summary>
    public bool BlgSocialAiBlurbsEnabled { get; set; }

    /// <summary>Side-by-side cover choice. OFF → a
    /// story still carries at most one scene per (form × focus) and the
    /// reader shows that scene alone, exactly as before the multi-scene work.
    /// Admin kill-switch. Flipping it off does NOT delete the
    /// extra scenes; they simply stop being
    /// served for display until it is flipped back on.</summary>
    public bool CategoryCoverSelectionEnabled { get; set; }

    /// <summary>Admin master switch for the automated daily story-of-the-day prompt pipeline (DailyPromptGeneratorJob generating prompts for T+1). AI generation has real cost, so while off the job dispatches no model call.</summary>
    public bool DailyPromptPipelineEnabled { get; set; }

    /// <summary>Separate flag for the per-user daily-prompt email. Kept separate from DailyPromptPipelineEnabled because the gamification opt-in flow may want to land independently of the AI generation flow.</summary>
    public bool DailyPromptEmailEnabled { get; set; }

    /// <summary>Felicitation email on the author's <c>BirthDate</c> day. Admin kill-switch: off → the daily job short-circuits and no birthday email is sent.</summary>
    public bool BirthdayEmailEnabled { get; set; }

    /// <summary>
    /// Everything from here down defaults on, so each entry acts as a kill switch: only an explicit
    /// false in configuration disables it.
    /// </summary>
    public bool ReadAlongEnabled { get; set; } = true;
    public bool VoiceCloningEnabled { get; set; } = true;
    public bool VoiceCloningIvcEnabled { get; set; } = true;
    public bool CreditsEnabled { get; set; } = true;
    public bool VoiceExtraClonesEnabled { get; set; } = true;
    public bool VoiceSharingEnabled { get; set; } = true;
    public bool OwnVoiceNarrationEnabled { get; set; } = true;
    public bool AudioExtraVersionsEnabled { get; set; } = true;
    public bool PseudonymsEnabled { get; set; } = true;
    public bool AuthorStoryDeletionEnabled { get; set; } = true;
    public bool HomeAudioRowEnabled { get; set; } = true;
    public bool AssistantEnabled { get; set; } = true;
    public bool HomeEndlessFeedEnabled { get; set; } = true;
    public bool HomeCatalogueEndpointEnabled { get; set; } = true;
    public bool AnimatedBackgroundLight { get; set; } = true;
    public bool AnimatedBackgroundDark { get; set; } = true;
    public bool SeasonalThemesEnabled { get; set; } = true;
    public bool ReaderCustomizationEnabled { get; set; } = true;
    public bool ProfileEnrichmentEnabled { get; set; } = true;
    public bool CatalogueCoverUpgradeEnabled { get; set; } = true;
    public bool InstalmentAutoNarrationEnabled { get; set; } = true;
}
