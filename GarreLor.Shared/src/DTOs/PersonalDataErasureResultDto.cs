namespace GarreLor.Shared.DTOs;

/// <summary>
/// GDPR Art.17 erasure output: a per-bucket summary of what was
/// deleted vs anonymised, so support can confirm the request was honoured.
/// <c>Deleted</c> = hard-deleted; <c>Anonymised</c> = retained for numerical
/// continuity but personal identifiers scrubbed.
/// </summary>
public sealed record PersonalDataErasureResultDto(
    DateTime ProcessedAtUtc,

    // ── Analytics ───────────────────────────────────────────────────────────
    int AnalyticsSessionsAnonymised,
    int AnalyticsEventsAnonymised,

    // ── Personalisation ─────────────────────────────────────────────────────
    int RecommendationsDeleted,
    int ReadingProgressDeleted,
    int FavoritesDeleted,

    // ── Engagement (comments / ratings / search) ────────────────────────────
    int CommentLikesDeleted,
    int PageCommentLikesDeleted,
    /// <summary>Chapter ratings the user entered (hard-deleted).</summary>
    int ChapterRatingsDeleted,
    int StoryRatingsDeleted,
    int SearchHistoryDeleted,

    // ── Social (follows) ────────────────────────────────────────────────────
    int FollowingDeleted,
    /// <summary>Follow rows that pointed AT the erased user (inbound).</summary>
    int FollowersDeleted,

    // ── Notifications ───────────────────────────────────────────────────────
    /// <summary>In-app recipient rows deleted.</summary>
    int NotificationRecipientsDeleted,
    /// <summary>Standalone outbound notification rows deleted.</summary>
    int NotificationsDeleted,
    /// <summary>In-app recipient rows anonymised.</summary>
    int NotificationsAnonymised,
    int NotificationPreferencesDeleted,
    int NewsletterSubscriptionsDeleted,

    // ── Support / moderation ────────────────────────────────────────────────
    int SupportTicketsAnonymised,
    int TestChallengeAttemptsDeleted,
    int ReportsAnonymised,
    int AdminBlockEventsAnonymised,

    // ── Interest & demographic profile ──────────────────────────────────────
    int InterestProfilesDeleted,
    int MusicGenresDeleted,
    int HobbiesDeleted,
    int ProfessionGroupsDeleted,

    // ── Marketing ───────────────────────────────────────────────────────────
    /// <summary>Marketing campaign recipient rows hard-deleted.</summary>
    int CampaignRecipientsDeleted = 0,
    /// <summary>Marketing lead rows hard-deleted.</summary>
    int MarketingLeadsDeleted = 0,

    // ── Personalisation customisations ──────────────────────────────────────
    int ReaderCustomizationsDeleted = 0,
    int AuthorVoicesDeleted = 0,
    int SharedVoiceListingsDeleted = 0,
    int PseudonymFollowingDeleted = 0,
    /// <summary>Story assistant usage rows hard-deleted.</summary>
    int AssistantUsageDeleted = 0,
    int PersonalNarrationsDeleted = 0,
    int PersonalNarrationStoryAudiosDeleted = 0,

    // ── Reader profile / habits ─────────────────────────────────────────────
    int SubscriptionsDeleted = 0,
    int TrophiesDeleted = 0,
    int ReadingActivityDeleted = 0,
    int ChapterCompletionsDeleted = 0,

    // ── Cover designer ──────────────────────────────────────────────────────
    /// <summary>Cover design rows hard-deleted.</summary>
    int CoverDesignsDeleted = 0,
    /// <summary>Cover design revision rows deleted.</summary>
    int CoverDesignRevisionsDeleted = 0,
    /// <summary>Cover media blobs purged from storage. Best-effort count.</summary>
    int CoverDesignBlobsPurged = 0,

    // ── Operational subscriptions (analytics + marketing digests) ───────────
    int AnalyticsDigestRecipientsDeleted = 0,

    // ── Multi-candidate cover designs ───────────────────────────────────────
    /// <summary>Cover candidate rows deleted across the user's designs.</summary>
    int CoverCandidateDesignsDeleted = 0,

    /// <summary>Cover media blobs purged from candidate rows. Best-effort count.</summary>
    int CoverCandidateDesignBlobsPurged = 0,

    // ── Remint prompt ───────────────────────────────────────────────────────
    /// <summary>Prompt-send de-dup ledger rows deleted.</summary>
    int PromptSendsDeleted = 0,

    // ── Product tour ─────────────────────────────────────────────────────────
    /// <summary>Product-tour progress rows purged on erasure.</summary>
    int TourProgressDeleted = 0
);
