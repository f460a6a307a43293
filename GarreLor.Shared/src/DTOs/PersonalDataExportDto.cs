using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Everything GarreLor holds about a user (GDPR Art. 15 / Art. 20). The
/// blocks added after <c>AnalyticsDigestRecipients</c> are optional and
/// default to null.
/// </summary>
public sealed record PersonalDataExportDto(
    string UserId,
    DateTime ExportedAtUtc,
    string Format,
    PersonalDataProfileDto Profile,
    PersonalDataAnalyticsBlockDto Analytics,
    PersonalDataContentBlockDto Content,
    PersonalDataEngagementBlockDto Engagement,
    PersonalDataMessagingBlockDto Messaging,
    PersonalDataModerationBlockDto Moderation,
    PersonalDataRevenueShareBlockDto RevenueShare,
    IReadOnlyList<PersonalDataEmailCampaignActivityDto> EmailCampaignActivity,
    IReadOnlyList<PersonalDataMarketingLeadDto> MarketingLeads,
    IReadOnlyList<PersonalDataAnalyticsDigestRecipientDto> AnalyticsDigestRecipients,
    IReadOnlyList<PersonalDataAuthorVoiceDto>? AuthorVoices = null,
    PersonalDataCreditsBlockDto? Credits = null,
    PersonalDataSharedVoicesBlockDto? SharedVoices = null,
    IReadOnlyList<PersonalDataPseudonymDto>? OwnedPseudonyms = null,
    IReadOnlyList<PersonalDataPseudonymFollowDto>? PseudonymFollowing = null,
    PersonalDataAssistantBlockDto? Assistant = null,
    PersonalDataActivityLogBlockDto? ActivityLog = null,
    PersonalDataAccountSecurityBlockDto? AccountSecurity = null,
    IReadOnlyList<PersonalDataPersonalNarrationDto>? PersonalNarrations = null,
    PersonalDataProfileEnrichmentBlockDto? ProfileEnrichment = null,
    PersonalDataReaderCustomizationBlockDto? ReaderCustomizations = null,
    IReadOnlyList<PersonalDataTrophyDto>? Trophies = null,
    PersonalDataReadingActivityDto? ReadingActivity = null,
    IReadOnlyList<PersonalDataChapterCompletionDto>? ChapterCompletions = null,
    IReadOnlyList<PersonalDataStoryCoverDesignDto>? CoverDesigns = null,
    IReadOnlyList<PersonalDataCoverCandidateDesignDto>? CoverCandidateDesigns = null,
    PersonalDataAuth0IdentityBlockDto? Auth0Identity = null,
    PersonalDataOneSignalBlockDto? OneSignal = null,
    PersonalDataStripeBlockDto? StripeProcessor = null,
    PersonalDataElevenLabsProcessorBlockDto? ElevenLabsProcessor = null,
    PersonalDataBlobStorageBlockDto? BlobStorage = null,
    PersonalDataStoreBillingBlockDto? StoreBilling = null,
    IReadOnlyList<PersonalDataPromptSendDto>? PromptSends = null,
    IReadOnlyList<PersonalDataTourProgressDto>? TourProgress = null,
    PersonalDataServerLogBlockDto? ServerLogs = null);
