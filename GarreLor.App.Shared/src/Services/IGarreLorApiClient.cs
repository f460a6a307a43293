using System.Net;
using GarreLor.App.Shared.Services.Push;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.AccountPurge;
using GarreLor.Shared.DTOs.Admin;
using GarreLor.Shared.DTOs.BabyLoveGrowth;
using GarreLor.Shared.DTOs.Campaigns;
using GarreLor.Shared.DTOs.Onboarding;
using GarreLor.Shared.DTOs.Credits;
using GarreLor.Shared.DTOs.Finance;
using GarreLor.Shared.DTOs.Legal;
using GarreLor.Shared.DTOs.Audit;
using GarreLor.Shared.DTOs.Profile;
using GarreLor.Shared.DTOs.Reader;
using GarreLor.Shared.DTOs.RevenueShare;
using GarreLor.Shared.DTOs.Rohtext;
using GarreLor.Shared.DTOs.Social;
using GarreLor.Shared.DTOs.Support;
using GarreLor.Shared.DTOs.Trophies;
using GarreLor.Shared.Authors;
using StoryAudioProvider = GarreLor.Domain.Entities.StoryAudioProvider;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Client SDK for the GarreLor backend API.
/// </summary>
public interface IGarreLorApiClient
{
    /// <summary>
    /// Unfiltered story list; unlike the language calls, this takes no language or includeAi.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetStoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Takes a required language and returns detail DTOs, not cards.
    /// </summary>
    Task<IReadOnlyList<StoryDetailDto>> GetStarterSetAsync(string language, CancellationToken ct = default);
    /// <summary>
    /// The result is non-nullable, so a missing story cannot surface as null here.
    /// </summary>
    Task<StoryDetailDto> GetStoryAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Slug lookup with the same non-nullable detail result as the id lookup.
    /// </summary>
    Task<StoryDetailDto> GetStoryBySlugAsync(string slug, CancellationToken ct = default);
    /// <summary>
    /// Both id and slug are nullable, and the signature does not require either one, so the caller
    /// supplies whichever key it holds.
    /// </summary>
    Task<StoryAgeGateDto> GetStoryAgeGateAsync(int? id, string? slug, CancellationToken ct = default);
    /// <summary>
    /// versionNumber selects a specific stored version of the slug.
    /// </summary>
    Task<StoryDetailDto> GetStoryBySlugAndVersionAsync(string slug, int versionNumber, CancellationToken ct = default);
    /// <summary>
    /// Summaries of the versions that exist for the slug.
    /// </summary>
    Task<IReadOnlyList<StoryVersionSummaryDto>> GetStoryVersionsAsync(string slug, CancellationToken ct = default);
    /// <summary>
    /// Compares two version numbers of one slug.
    /// </summary>
    Task<StoryDiffDto> GetStoryDiffAsync(string slug, int fromVersion, int toVersion, CancellationToken ct = default);
    /// <summary>
    /// The result is nullable, so callers must handle a null meaning no new draft id came back.
    /// </summary>
    Task<int?> CreateNextDraftVersionAsync(int sourceStoryId, CancellationToken ct = default);
    /// <summary>
    /// excludeId works the same way as in IsAuthorSlugAvailableAsync. Pass the story's own id while
    /// editing so its current slug is not reported as taken.
    /// </summary>
    Task<SlugAvailabilityDto> IsStorySlugAvailableAsync(string slug, int? excludeId = null, CancellationToken ct = default);
    /// <summary>
    /// Builds a slug suggestion from a title.
    /// </summary>
    Task<string> SuggestStorySlugAsync(string title, CancellationToken ct = default);
    /// <summary>
    /// The CancellationToken sits in the middle of the list, so language, requireMultipleVersions,
    /// includeAi and excludeImported must be passed by name or after a token. Defaults are page 1,
    /// 24 per page and Newest. includeAi is a three-state flag, so null is a distinct value from
    /// false.
    /// </summary>
    Task<PagedResult<StoryDto>> GetStoriesByCategoryAsync(string categorySlug, int page = 1,
                                                          int pageSize = 24,
                                                          StorySortOrder sort = StorySortOrder.Newest,
                                                          CancellationToken ct = default, string? language = null,
                                                          bool requireMultipleVersions = false,
                                                          bool? includeAi = null,
                                                          bool excludeImported = false);
    /// <summary>
    /// The same layout as the category query: ct comes before language and includeAi, so those two
    /// are passed by name. Defaults are page 1 and 24 per page.
    /// </summary>
    Task<PagedResult<StoryDto>> GetStoriesByTagAsync(string tagSlug, int page = 1, int pageSize = 24,
                                                     CancellationToken ct = default, string? language = null,
                                                     bool? includeAi = null);
    /// <summary>
    /// ct comes before includeAi, so includeAi is passed by name.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetStoriesByAuthorAsync(int authorId, CancellationToken ct = default, bool? includeAi = null);
    /// <summary>
    /// Returns the current user's stories, with no language or AI filter.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetMyStoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// ct comes before includeAi, so includeAi is passed by name.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetStoriesByLanguageAsync(string language,
                                                            CancellationToken ct = default,
                                                            bool? includeAi = null);
    /// <summary>
    /// ct comes before language, so language is passed by name.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> SearchStoriesAsync(string query, CancellationToken ct = default, string? language = null);

    // Authors
    Task<IReadOnlyList<AuthorDto>> GetAuthorsAsync(CancellationToken ct = default);
    /// <summary>
    /// This overload and the sorted one below differ only by query and sort, which have no defaults
    /// there. A call with just (page, pageSize, ct) therefore always binds here. Adding defaults to
    /// query or sort would make such calls ambiguous.
    /// </summary>
    Task<PagedResult<AuthorDto>> GetAuthorsPagedAsync(int page, int pageSize, CancellationToken ct = default);

    /// <summary>Paged list with optional name/slug search + sort. The legacy
    /// non-sorted overload above stays for the Android / infobar surfaces
    /// that haven't been migrated to the new picker yet.</summary>
    Task<PagedResult<AuthorDto>> GetAuthorsPagedAsync(
        int page, int pageSize, string? query, AuthorSort sort, CancellationToken ct = default);
    /// <summary>
    /// The result is non-nullable, unlike the many nullable lookups below, so a missing author
    /// cannot come back as null.
    /// </summary>
    Task<AuthorDto> GetAuthorAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Non-nullable, like the id lookup.
    /// </summary>
    Task<AuthorDto> GetAuthorBySlugAsync(string slug, CancellationToken ct = default);
    /// <summary>
    /// ct precedes includeAi, so includeAi is passed by name.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetStoriesByAuthorSlugAsync(string slug, CancellationToken ct = default, bool? includeAi = null);
    /// <summary>
    /// userId is a string, unlike the int author ids elsewhere.
    /// </summary>
    Task<AuthorDto> GetAuthorByUserIdAsync(string userId, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back; callers refetch to show the stored bio.
    /// </summary>
    Task<bool> UpdateAuthorBioAsync(int authorId, string bio, CancellationToken ct = default);
    /// <summary>Pen-name slug availability check. Set <paramref name="excludeId"/>
    /// to the author id whose slug is being edited so the lookup doesn't flag
    /// the existing slug as taken.</summary>
    Task<SlugAvailabilityDto> IsAuthorSlugAvailableAsync(string slug, int? excludeId = null, CancellationToken ct = default);

    /// <summary>Every non-empty pen-name slug — drives the SSG path enumerator
    /// so each renames update the SEO sitemap without re-guessing aliases.</summary>
    Task<IReadOnlyList<PublicPseudonymSlugDto>> GetPublicPseudonymSlugsAsync(CancellationToken ct = default);

    /// <summary>Update the author's canonical (real-name) slug. Returns the new
    /// slug on success or <c>null</c> if the slug is invalid / taken.</summary>
    Task<string?> UpdateAuthorSlugAsync(int authorId, string newSlug, CancellationToken ct = default);

    // Share links migrated to the single short-link resolver — see
    // ResolveShortLinkAsync. A share link is simply a short link whose
    // destination is a story canonical URL; /s/{code} 302s there.

    // Monetization endpoints are routed through the singleton EntitlementsApiClient,
    // which handles the Pro bypass and update-link logic.
    Task<string> CreateCheckoutSessionAsync(string planId,
                                            CancellationToken ct = default);

    /// <summary>
    /// Open the Stripe Customer Portal. Throws if no active subscription.
    /// </summary>
    Task<string> CreatePortalSessionAsync(string? returnUrl = null, CancellationToken ct = default);

    /// <summary>
    /// Subscription snapshot for the current user. Drives SubscriptionService
    /// on Web/Android; iOS uses StoreKit + <see cref="RedeemAppleReceiptAsync"/>.
    /// </summary>
    Task<SubscriptionStatusDto> GetSubscriptionStatusAsync(CancellationToken ct = default);

    /// <summary>
    /// Verify an App Store receipt server-side and activate the matching plan.
    /// </summary>
    Task<IapRedemptionResultDto> RedeemAppleReceiptAsync(string receipt, string? productId, CancellationToken ct = default);

    /// <summary>
    /// Verify a Google Play purchase token and activate the matching plan.
    /// </summary>
    Task<IapRedemptionResultDto> RedeemGoogleReceiptAsync(string receipt, string? productId, CancellationToken ct = default);

    /// <summary>
    /// Verify an Amazon Appstore receipt and activate the matching plan.
    /// </summary>
    Task<IapRedemptionResultDto> RedeemAmazonReceiptAsync(string receipt, string? productId, CancellationToken ct = default);

    /// <summary>
    /// Verify a Samsung Galaxy Store purchase and activate the matching plan.
    /// </summary>
    Task<IapRedemptionResultDto> RedeemSamsungReceiptAsync(string receipt, string? productId, CancellationToken ct = default);

    /// <summary>Request account deletion (30-day grace).</summary>
    Task<bool> RequestDeletionAsync(int authorId, string contentChoice = "KeepPublic", CancellationToken ct = default);

    /// <summary>Cancel a pending deletion within the grace window.</summary>
    Task<bool> CancelDeletionAsync(int authorId, CancellationToken ct = default);

    /// <summary>
    /// Settings are keyed by the author id.
    /// </summary>
    Task<ReaderSettingsDto> GetReaderSettingsAsync(int authorId, CancellationToken ct = default);
    /// <summary>
    /// Replaces the settings for that author id; only a bool comes back.
    /// </summary>
    Task<bool> UpdateReaderSettingsAsync(int authorId, ReaderSettingsDto settings, CancellationToken ct = default);

    /// <summary>
    /// Serial stories whose next installment was expected in the last seven
    /// UTC days and is still unreleased. No author follow state is required.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetLastChanceStoriesAsync(
        string language, CancellationToken ct = default, bool? includeAi = null);

    /// <summary>
    /// Stories with new released content since the signed-in user's last saved
    /// reading progress. No pinned progress or queue membership is required.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetNewVersionAvailableStoriesAsync(
        string? language = null,
        int limit = 12,
        CancellationToken ct = default,
        bool? includeAi = null);

    /// <summary>Whether the current user follows the author for release emails, and the available options.</summary>
    Task<AuthorFollowStateDto> GetAuthorFollowStateAsync(int authorId, CancellationToken ct = default);
    /// <summary>
    /// Returns the fresh follow state, so the UI can take it as-is instead of flipping its own
    /// flag.
    /// </summary>
    Task<AuthorFollowStateDto> FollowAuthorAsync(int authorId, CancellationToken ct = default);
    /// <summary>
    /// Returns the updated state, like FollowAuthorAsync.
    /// </summary>
    Task<AuthorFollowStateDto> UnfollowAuthorAsync(int authorId, CancellationToken ct = default);

    /// <summary>Same follow state but for a pen name stage (different target kind).</summary>
    Task<AuthorFollowStateDto> GetPseudonymFollowStateAsync(int pseudonymId, CancellationToken ct = default);
    /// <summary>
    /// Pen-name ids are a different target kind from author ids, so they must not be mixed with the
    /// author calls.
    /// </summary>
    Task<AuthorFollowStateDto> FollowPseudonymAsync(int pseudonymId, CancellationToken ct = default);
    /// <summary>
    /// Returns the updated pen-name follow state.
    /// </summary>
    Task<AuthorFollowStateDto> UnfollowPseudonymAsync(int pseudonymId, CancellationToken ct = default);

    /// <summary>Whether the current user has favorited the story and where the star can be placed. No email consent.</summary>
    Task<StoryFavoriteStateDto> GetMyFavoriteStateAsync(int storyId, CancellationToken ct = default);
    /// <summary>
    /// Returns the updated favorite state for the story.
    /// </summary>
    Task<StoryFavoriteStateDto> AddFavoriteAsync(int storyId, CancellationToken ct = default);
    /// <summary>
    /// Returns the updated state, so the star can be redrawn from the response.
    /// </summary>
    Task<StoryFavoriteStateDto> RemoveFavoriteAsync(int storyId, CancellationToken ct = default);

    /// <summary>Favorited stories, newest-favorited first. Empty = none saved yet.</summary>
    Task<IReadOnlyList<StoryDto>> GetMyFavoritesAsync(CancellationToken ct = default);

    /// <summary>Bulk hydration for a resume queue (page-state restore, device
    /// switch, re-read recommender). Missing ids are simply absent from the
    /// result — callers resolve order/resume offsets from their own queue.</summary>
    Task<IReadOnlyList<StoryDto>> GetStoriesByIdsAsync(IReadOnlyCollection<int> ids, CancellationToken ct = default);

    /// <summary>
    /// Serial stories the signed-in user follows for new-installment email
    /// (Follow/Merken), soonest expected installment first. Drives the
    /// logged-in Zur Liste page; each result is a normal StoryDto card. Empty
    /// collection when the user follows none.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetMyStorySubscriptionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Category list with no parameters.
    /// </summary>
    Task<IReadOnlyList<CategoryDto>> GetCategoriesAsync(CancellationToken ct = default);

    /// <summary>Published curated-collection summaries for the /collections listing.</summary>
    Task<IReadOnlyList<CollectionSummaryDto>> GetCollectionsAsync(CancellationToken ct = default);

    /// <summary>One curated collection by slug (metadata + ordered stories). Throws when missing.</summary>
    Task<CollectionDetailDto> GetCollectionBySlugAsync(string slug, CancellationToken ct = default);

    /// <summary>Music genres (slug + translated name) for the genre filter. Empty when none.</summary>
    Task<IReadOnlyList<CatalogItemDto>> GetMusicGenresAsync(CancellationToken ct = default);

    /// <summary>Hobbies for the profile create/edit hobby picker. Empty when none configured.</summary>
    Task<IReadOnlyList<CatalogItemDto>> GetHobbiesAsync(CancellationToken ct = default);

    /// <summary>Profession groups for the profile create/edit profession picker. Empty when none configured.</summary>
    Task<IReadOnlyList<CatalogItemDto>> GetProfessionGroupsAsync(CancellationToken ct = default);

    // Comments & Reactions
    Task<IReadOnlyList<CommentDto>> GetCommentsAsync(int storyId, CancellationToken ct = default);
    /// <summary>
    /// Returns the created comment, not a bool.
    /// </summary>
    Task<CommentDto> AddCommentAsync(int storyId, CreateCommentDto dto, CancellationToken ct = default);

    /// <summary>Edit someone else's comment (Moderator/Admin). Author uses the pen-name endpoint.</summary>
    Task<CommentDto> UpdateCommentAsync(int storyId, int commentId, UpdateCommentDto dto,
                                        CancellationToken ct = default);

    /// <summary>Delete a main comment (own / story author's / Moderator-Admin).
    /// Returns the typed outcome.</summary>
    Task<CommentDeleteResult> DeleteCommentAsync(int storyId, int commentId,
                                                 CancellationToken ct = default);

    /// <summary>
    /// Toggle the emoji reaction on a main comment. Returns the server-computed
    /// outcome.
    /// </summary>
    Task<CommentLikeDto> ToggleCommentLikeAsync(int storyId, int commentId,
                                                CancellationToken ct = default);

    // Story 1-10 rating
    Task<StoryRatingDto> GetMyRatingAsync(int storyId, CancellationToken ct = default);
    /// <summary>
    /// value is the rating on the 1–10 scale named in the section heading; the int type itself does
    /// not limit it.
    /// </summary>
    Task<StoryRatingDto> SubmitRatingAsync(int storyId, int value, CancellationToken ct = default);
    /// <summary>
    /// Returns the rating state after removal.
    /// </summary>
    Task<StoryRatingDto> DeleteMyRatingAsync(int storyId, CancellationToken ct = default);

    /// <summary>Current user's like/dislike vote on a chapter (no email consent involved).</summary>
    Task<ChapterRatingDto> GetMyChapterRatingAsync(int chapterId, CancellationToken ct = default);
    /// <summary>Submit or switch the chapter vote; <c>1</c> like, <c>-1</c> dislike (same value toggles off).</summary>
    Task<ChapterRatingDto> SubmitChapterRatingAsync(int chapterId, int value, CancellationToken ct = default);
    /// <summary>
    /// An explicit clear, as an alternative to toggling off by resubmitting the same value.
    /// </summary>
    Task<ChapterRatingDto> ClearChapterRatingAsync(int chapterId, CancellationToken ct = default);

    // Page-anchored public comments. Reader fetches the thread for one chapter;
    // filtering by current/past page happens client-side against CharacterOffset.
    Task<IReadOnlyList<PageCommentDto>> GetPageCommentsAsync(int chapterId, CancellationToken ct = default);
    /// <summary>
    /// Returns the created page comment.
    /// </summary>
    Task<PageCommentDto> AddPageCommentAsync(int chapterId, CreatePageCommentDto dto, CancellationToken ct = default);
    /// <summary>
    /// The edit takes only the new text, not a DTO.
    /// </summary>
    Task<PageCommentDto> UpdatePageCommentAsync(int chapterId, int commentId, string text, CancellationToken ct = default);
    /// <summary>
    /// Returns the same typed CommentDeleteResult as main-comment deletes.
    /// </summary>
    Task<CommentDeleteResult> DeletePageCommentAsync(int chapterId, int commentId, CancellationToken ct = default);

    /// <summary>
    /// Toggle the emoji reaction on a page-anchored comment (same rule as
    /// <see cref="ToggleCommentLikeAsync"/>). Returns the server-computed outcome.
    /// </summary>
    Task<PageCommentLikeResultDto> TogglePageCommentLikeAsync(int chapterId, int commentId, CancellationToken ct = default);

    // Subscriptions
    Task<IReadOnlyList<SubscriptionPlanDto>> GetSubscriptionPlansAsync(CancellationToken ct = default);

    /// <summary>Most recent notifications for the current user.</summary>
    Task<IReadOnlyList<NotificationDto>> GetNotificationsAsync(CancellationToken ct = default);

    /// <summary>Mark a notification read.</summary>
    Task<bool> MarkNotificationReadAsync(int notificationId, CancellationToken ct = default);

    /// <summary>Bulk-mark every unread notification as read for the current user.</summary>
    Task<bool> MarkAllNotificationsReadAsync(CancellationToken ct = default);

    /// <summary>Dismiss (remove) a notification from the user's inbox.</summary>
    Task<bool> DismissNotificationAsync(int notificationId, CancellationToken ct = default);

    /// <summary>Remove every read notification (the "clean up" action); returns the number cleared.</summary>
    Task<int> DismissReadNotificationsAsync(CancellationToken ct = default);

    /// <summary>Unread notification count for the top-bar badge.</summary>
    Task<int> GetUnreadNotificationCountAsync(CancellationToken ct = default);

    /// <summary>Per-surface email opt-in preferences for the current user.</summary>
    Task<IReadOnlyList<NotificationPreferenceDto>> GetNotificationPreferencesAsync(CancellationToken ct = default);

    /// <summary>Upsert the user's per-surface preferences.</summary>
    Task<bool> SetNotificationPreferencesAsync(IReadOnlyCollection<NotificationPreferenceDto> prefs, CancellationToken ct = default);

    /// <summary>The signed-in user's Meine-Bibliothek mail-preference snapshot.</summary>
    Task<NewsletterPreferencesDto> GetNewsletterPreferencesAsync(CancellationToken ct = default);

    /// <summary>Apply per-signal + catalogue-category changes; null fields keep their current value.</summary>
    Task<bool> SetNewsletterPreferencesAsync(NewsletterPreferencesUpdateDto update, CancellationToken ct = default);

    /// <summary>Dismiss the in-app "pick your newsletters" banner permanently.</summary>
    Task<bool> DismissNewsletterOptInBannerAsync(CancellationToken ct = default);

    /// <summary>The signed-in user's what's-new mail channel preference.</summary>
    Task<ReleaseNotesPreferenceDto> GetReleaseNotesPreferenceAsync(CancellationToken ct = default);

    /// <summary>Apply a partial change to the channel; null fields keep their current value.</summary>
    Task<bool> SetReleaseNotesPreferenceAsync(ReleaseNotesPreferenceUpdateDto update, CancellationToken ct = default);

    /// <summary>Reader's ornament picker source.</summary>
    Task<IReadOnlyList<ReaderOrnamentDto>> GetReaderOrnamentsAsync(CancellationToken ct = default);

    /// <summary>Per-user per-story customization (chosen font + ornament + dual-color). Null row = story default.</summary>
    Task<StoryCustomizationDto?> GetStoryCustomizationAsync(int storyId, CancellationToken ct = default);

    /// <summary>Upsert a partial customization; null fields keep their current value. Returns true on success.</summary>
    Task<bool> SaveStoryCustomizationAsync(int storyId, StoryCustomizationUpdateDto update, CancellationToken ct = default);

    /// <summary>Clear the per-user override — reader falls back to the story default.</summary>
    Task<bool> DeleteStoryCustomizationAsync(int storyId, CancellationToken ct = default);

    /// <summary>Public gift snapshot for the recipient landing page.</summary>
    Task<ReaderGiftDto?> GetReaderGiftAsync(string shareToken, CancellationToken ct = default);

    // Gift links for one story (create, list, revoke, send by email).
    Task<IReadOnlyList<GiftLinkDto>> GetGiftLinksAsync(int storyId, CancellationToken ct = default);
    /// <summary>
    /// Nullable, so a refused create comes back as null. label is optional.
    /// </summary>
    Task<GiftLinkDto?> CreateGiftLinkAsync(int storyId, string? label, CancellationToken ct = default);
    /// <summary>
    /// The link is identified by the story plus its token.
    /// </summary>
    Task<bool> DeleteGiftLinkAsync(int storyId, string token, CancellationToken ct = default);
    /// <summary>
    /// Returns the raw HttpStatusCode rather than a bool, so callers can tell apart the different
    /// refusal cases of the send. personalMessage and locale are optional.
    /// </summary>
    Task<HttpStatusCode> SendGiftLinkEmailAsync(int storyId, string token, string recipientEmail,
                                                string? personalMessage, string? locale,
                                                CancellationToken ct = default);

    // Trophies (gamification)
    /// <summary>All catalog trophies with per-user state + progress. Throws on
    /// 401 for unauthenticated callers (same contract as
    /// <c>GetNotificationsAsync</c>); callers should suppress for Guest UX.</summary>
    Task<IReadOnlyList<TrophyDto>> GetTrophiesAsync(CancellationToken ct = default);

    /// <summary>Server-owned unnotified rows resolved to catalog copy so the
    /// reading session can present earned trophies exactly once.</summary>
    Task<IReadOnlyList<UnnotifiedTrophyDto>> GetUnnotifiedTrophiesAsync(CancellationToken ct = default);

    /// <summary>Per-code acknowledge after the unlock overlay is shown or
    /// deliberately not shown — the next session then stops proposing it.</summary>
    Task<bool> AcknowledgeTrophyAsync(string code, CancellationToken ct = default);

    /// <summary>
    /// since and until are non-nullable here, unlike the analytics calls that take nullable bounds.
    /// The DateTime type does not enforce a Kind.
    /// </summary>
    Task<NewsletterAdminOverviewDto> GetNewsletterAdminOverviewAsync(
        DateTime since, DateTime until, CancellationToken ct = default);

    /// <summary>
    /// The same required window as the overview; one point is returned per day in the range.
    /// </summary>
    Task<IReadOnlyList<NewsletterAdminDailyPointDto>> GetNewsletterSendHistoryByDayAsync(
        DateTime since, DateTime until, CancellationToken ct = default);

    /// <summary>
    /// limit defaults to 10.
    /// </summary>
    Task<IReadOnlyList<NewsletterAdminTopStoryDto>> GetNewsletterTopClickedStoriesAsync(
        DateTime since, DateTime until, int limit = 10, CancellationToken ct = default);

    /// <summary>
    /// This takes a day count (default 30) rather than a since/until pair.
    /// </summary>
    Task<NewsletterDeliveryInsightsDto> GetNewsletterDeliveryInsightsAsync(
        int days = 30, CancellationToken ct = default);

    /// <summary>
    /// The outcome comes back as a result DTO rather than a bool.
    /// </summary>
    Task<NewsletterSendTestResultDto> SendNewsletterTestAsync(
        NewsletterSendTestRequestDto request, CancellationToken ct = default);

    /// <summary>
    /// A single view DTO feeds the release-announcement admin screen; the calls below mutate parts
    /// of it.
    /// </summary>
    Task<ReleaseAnnouncementAdminViewDto> GetReleaseAnnouncementAdminAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns only a bool, so callers refetch the admin view to see the new recipient.
    /// </summary>
    Task<bool> AddReleaseRecipientAsync(AddReleaseRecipientDto dto, CancellationToken ct = default);
    /// <summary>
    /// The recipient is addressed by its id; only a bool comes back.
    /// </summary>
    Task<bool> UpdateReleaseRecipientAsync(int id, UpdateReleaseRecipientDto dto, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back, so callers refetch the view after the delete.
    /// </summary>
    Task<bool> DeleteReleaseRecipientAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Settings are replaced through their own DTO; only a bool comes back.
    /// </summary>
    Task<bool> UpdateReleaseSettingsAsync(UpdateReleaseSettingsDto dto, CancellationToken ct = default);
    /// <summary>
    /// Takes no recipient list here, unlike SendCampaignTestAsync.
    /// </summary>
    Task<bool> SendReleaseTestAsync(CancellationToken ct = default);
    /// <summary>
    /// take defaults to 10 history rows.
    /// </summary>
    Task<IReadOnlyList<ReleaseAnnouncementLogDto>> GetReleaseHistoryAsync(int take = 10, CancellationToken ct = default);

    /// <summary>
    /// The version list is keyed by store.
    /// </summary>
    Task<IReadOnlyList<AppStoreVersionDto>> GetAppStoreVersionsAsync(CancellationToken ct = default);
    /// <summary>
    /// storeKey and version are plain strings; the updated row comes back non-null.
    /// </summary>
    Task<AppStoreVersionDto> SetAppStoreVersionOverrideAsync(string storeKey, string version, CancellationToken ct = default);

    /// <summary>
    /// Triggers the daily run on demand and returns its summary.
    /// </summary>
    Task<NewsletterRunSummaryDto> RunNewsletterDailyNowAsync(CancellationToken ct = default);
    /// <summary>
    /// The weekly counterpart of the daily trigger.
    /// </summary>
    Task<NewsletterRunSummaryDto> RunNewsletterWeeklyNowAsync(CancellationToken ct = default);

    // Campaigns — product/announcement/editorial blasts to an audience segment.
    Task<IReadOnlyList<CampaignSummaryDto>> ListCampaignsAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable, so a missing or refused campaign comes back as null.
    /// </summary>
    Task<CampaignDetailDto?> GetCampaignAsync(int id, CancellationToken ct = default);

    /// <summary>The saved campaign on success; null when the server refused the
    /// create/update (validation, directive conflict, or a blocked directive).</summary>
    Task<CampaignDetailDto?> CreateCampaignAsync(SaveCampaignRequest request, CancellationToken ct = default);
    /// <summary>
    /// Null carries the same meaning as in CreateCampaignAsync: the server refused the save.
    /// </summary>
    Task<CampaignDetailDto?> UpdateCampaignAsync(int id, SaveCampaignRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteCampaignAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Counts an unsaved audience definition, so an audience can be sized before a segment exists.
    /// Null on failure.
    /// </summary>
    Task<AudienceCountDto?> CountCampaignAudienceAsync(AudienceDefinitionDto definition, CancellationToken ct = default);
    /// <summary>
    /// limit defaults to 20 links.
    /// </summary>
    Task<IReadOnlyList<CampaignLinkStatDto>> GetCampaignLinkStatsAsync(int id, int limit = 20, CancellationToken ct = default);
    /// <summary>
    /// Defaults are page 1 and 50 per page. status is optional.
    /// </summary>
    Task<CampaignRecipientPageDto?> GetCampaignRecipientsAsync(int id, int page = 1, int pageSize = 50,
                                                               string? status = null, CancellationToken ct = default);

    /// <summary>
    /// Lists every saved segment.
    /// </summary>
    Task<IReadOnlyList<CampaignSegmentDto>> ListCampaignSegmentsAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing segment.
    /// </summary>
    Task<CampaignSegmentDto?> GetCampaignSegmentAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Nullable when the server refuses the create.
    /// </summary>
    Task<CampaignSegmentDto?> CreateCampaignSegmentAsync(SaveCampaignSegmentRequest request,
                                                         CancellationToken ct = default);
    /// <summary>
    /// Nullable when the server refuses the update.
    /// </summary>
    Task<CampaignSegmentDto?> UpdateCampaignSegmentAsync(int id, SaveCampaignSegmentRequest request,
                                                         CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteCampaignSegmentAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Sends the campaign to its audience; only a bool comes back.
    /// </summary>
    Task<bool> SendCampaignAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Resuming is a separate call from sending.
    /// </summary>
    Task<bool> ResumeCampaignAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// The recipients are passed explicitly as strings rather than drawn from the campaign
    /// audience.
    /// </summary>
    Task<CampaignSendTestResultDto?> SendCampaignTestAsync(int id, IReadOnlyList<string> recipients,
                                                           CancellationToken ct = default);

    /// <summary>
    /// The standing list of test recipients.
    /// </summary>
    Task<IReadOnlyList<CampaignTestRecipientDto>> ListCampaignTestRecipientsAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable when the add is refused.
    /// </summary>
    Task<CampaignTestRecipientDto?> AddCampaignTestRecipientAsync(AddCampaignTestRecipientDto dto, CancellationToken ct = default);
    /// <summary>
    /// The recipient is addressed by id.
    /// </summary>
    Task<bool> UpdateCampaignTestRecipientAsync(int id, UpdateCampaignTestRecipientDto dto, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteCampaignTestRecipientAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// scheduledAt is a bare DateTime; the type does not fix its Kind, so the caller is responsible
    /// for which clock it means.
    /// </summary>
    Task<bool> ScheduleCampaignAsync(int id, DateTime scheduledAt, CancellationToken ct = default);
    /// <summary>
    /// Clears a scheduled send.
    /// </summary>
    Task<bool> UnscheduleCampaignAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Previews from a request object, so unsaved content can be rendered.
    /// </summary>
    Task<CampaignPreviewDto?> PreviewCampaignAsync(CampaignPreviewRequest request, CancellationToken ct = default);
    /// <summary>
    /// The stream belongs to the caller; this signature says nothing about closing it. contentType
    /// is optional, and fileName is required alongside it.
    /// </summary>
    Task<CampaignImageUploadDto?> UploadCampaignImageAsync(Stream content, string fileName,
                                                           string? contentType, CancellationToken ct = default);

    // Leads — non-member contacts captured for the marketing DB (GDPR
    // Art. 14, informed double opt-in).
    Task<IReadOnlyList<LeadDto>> ListLeadsAsync(int? categoryId = null, string? search = null,
                                                CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing lead.
    /// </summary>
    Task<LeadDto?> GetLeadAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Null when the server refuses the create.
    /// </summary>
    Task<LeadDto?> CreateLeadAsync(SaveLeadRequest request, CancellationToken ct = default);
    /// <summary>
    /// Null when the server refuses the update.
    /// </summary>
    Task<LeadDto?> UpdateLeadAsync(int id, SaveLeadRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteLeadAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Categories group leads; ListLeadsAsync can filter by a category id.
    /// </summary>
    Task<IReadOnlyList<LeadCategoryDto>> ListLeadCategoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<LeadCategoryDto?> CreateLeadCategoryAsync(SaveLeadCategoryRequest request, CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<LeadCategoryDto?> UpdateLeadCategoryAsync(int id, SaveLeadCategoryRequest request,
                                                   CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteLeadCategoryAsync(int id, CancellationToken ct = default);

    // CSV import — preview, then commit with the admin's column mapping and
    // duplicate strategy.
    Task<LeadImportPreviewDto?> PreviewLeadImportAsync(Stream content, string fileName,
                                                       CancellationToken ct = default);
    /// <summary>
    /// Preview and import each take their own stream, so the file is sent twice. A stream already
    /// read by PreviewLeadImportAsync has to be rewound or reopened before it is passed here.
    /// </summary>
    Task<LeadImportResultDto?> ImportLeadsAsync(Stream content, string fileName, LeadImportOptions options,
                                                CancellationToken ct = default);

    // Short links — per-channel URLs for tracking.
    Task<IReadOnlyList<ShortLinkSummaryDto>> ListShortLinksAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing link.
    /// </summary>
    Task<ShortLinkDetailDto?> GetShortLinkAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteShortLinkAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// since and until are optional bounds.
    /// </summary>
    Task<ShortLinkClickStatsDto?> GetShortLinkClickStatsAsync(int id, DateTime? since = null, DateTime? until = null,
                                                              CancellationToken ct = default);
    /// <summary>
    /// Returns a non-nullable save result, so callers read success or failure from the result
    /// itself.
    /// </summary>
    Task<ShortLinkSaveResult> CreateShortLinkAsync(ShortLinkCreateRequestDto request, CancellationToken ct = default);
    /// <summary>
    /// Same result shape as the create.
    /// </summary>
    Task<ShortLinkSaveResult> UpdateShortLinkAsync(int id, ShortLinkUpdateRequestDto request, CancellationToken ct = default);

    // Push notifications
    /// <summary>Signed identity token binding this user to their push subscriptions, or
    /// <c>null</c> if unauthenticated, identity signing is off, or the call fails.</summary>
    Task<PushIdentityTokenResult?> GetPushIdentityTokenAsync(CancellationToken ct = default);

    // Discount promotions
    Task<IReadOnlyList<PromotionDto>> GetPromotionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing promotion.
    /// </summary>
    Task<PromotionDto?> GetPromotionAsync(int id, CancellationToken ct = default);

    // Help topics. Public + cached on the server.
    Task<IReadOnlyList<HelpTopicDto>> GetHelpTopicsAsync(CancellationToken ct = default);

    // Search
    /// <param name="language">Preferred language for story hits; null = no
    /// language filter. Callers pass the UI language so results never mix
    /// languages. Chapter and author hits are not language-filtered.</param>
    Task<SearchResultsDto> SearchAsync(string query, int maxResults = 10,
                                       CancellationToken ct = default, string? language = null,
                                       bool? includeAi = null);

    /// <summary>
    /// The signed-in reader's recent search topics, most-recent-first, signed-out
    /// users get an empty list (never an error).
    /// </summary>
    Task<IReadOnlyList<string>> GetSearchHistoryAsync(CancellationToken ct = default);

    /// <summary>Append (dedupe + cap) the signed-in user's search query. No-op signed-out.</summary>
    Task AddSearchHistoryAsync(string query, CancellationToken ct = default);

    /// <summary>Remove every recent-search entry for the signed-in user. No-op signed-out.</summary>
    Task ClearSearchHistoryAsync(CancellationToken ct = default);

    /// <summary>Remove a single recent-search entry (case-insensitive exact match). No-op signed-out.</summary>
    Task DeleteSearchHistoryItemAsync(string query, CancellationToken ct = default);

    // Author dashboard
    /// <summary>Create a new empty draft story in the author's library. Returns the new story's id.</summary>
    Task<int?> CreateDraftAsync(CancellationToken ct = default);

    /// <summary>Delete one of the author's drafts. Only succeeds while the story is still unpublished.</summary>
    Task<DeleteDraftClientResult> DeleteDraftAsync(int draftId, CancellationToken ct = default);

    /// <summary>
    /// Delete one of the author's own LIVE stories (soft delete with a 30-day purge window).
    /// </summary>
    Task<StoryDeleteResponseDto> DeleteStoryAsync(int id, CancellationToken ct = default);

    /// <summary>Restore a soft-deleted story still in its 30-day purge window.</summary>
    Task<bool> RestoreStoryAsync(int id, CancellationToken ct = default);

    /// <summary>Irreversible hard purge — Moderator/Admin only. Story's
    /// content + comments + ratings are gone for good.</summary>
    Task<bool> AdminDeleteStoryImmediateAsync(int id, CancellationToken ct = default);

    /// <summary>Load every story in the current author's library, regardless of publication state.</summary>
    Task<IReadOnlyList<DraftSummaryDto>> GetMyDraftsAsync(CancellationToken ct = default);

    /// <summary>Load one of the current author's drafts with its chapters in display order.</summary>
    Task<StoryDetailDto?> GetDraftAsync(int draftId, CancellationToken ct = default);

    /// <summary>
    /// Load one of the current author's OWN live stories with its chapters in
    /// display order — the editor read path.
    /// </summary>
    Task<StoryDetailDto?> GetOwnedStoryAsync(int storyId, CancellationToken ct = default);

    /// <summary>Update title + synopsis + category on the draft.</summary>
    Task<bool> UpdateDraftMetadataAsync(int draftId, UpdateDraftMetadataDto dto, CancellationToken ct = default);

    /// <summary>Add one chapter at the end of the draft.</summary>
    Task<ChapterSaveResult> AddDraftChapterAsync(int draftId, CancellationToken ct = default);

    /// <summary>Overwrite one chapter. Null Audio preserves state.</summary>
    Task<ChapterSaveResult> UpdateDraftChapterAsync(int draftId, int chapterId,
                                                    UpdateDraftChapterDto dto, CancellationToken ct = default);

    /// <summary>Delete one chapter.</summary>
    Task<bool> DeleteDraftChapterAsync(int draftId, int chapterId, CancellationToken ct = default);

    /// <summary>Reorder the chapters of the draft by OrderIndex.</summary>
    Task<bool> ReorderDraftChaptersAsync(int draftId, ReorderChaptersDto dto, CancellationToken ct = default);

    /// <summary>
    /// Publish the draft. Returns the resolved category + OrderIndex on the
    /// happy path.
    /// </summary>
    Task<PublishResultDto?> PublishDraftAsync(int draftId, string? slug = null,
                                              EnableAudioRequestDto? audio = null,
                                              int? pseudonymId = null,
                                              bool? isSerialized = null,
                                              DateTime? nextInstallmentExpectedAt = null,
                                              CancellationToken ct = default);

    /// <summary>
    /// Post-publish attribution control. Switching the pen name
    /// (or reverting to the real name, <c>null</c>) updates the byline + catalogue.
    /// </summary>
    Task<bool> SetStoryAttributionAsync(int storyId, int? pseudonymId, CancellationToken ct = default);

    /// <summary>
    /// Per-story voice-rights opt-in. Off = no per-user (personal)
    /// narrations may be created or played for this story.
    /// </summary>
    Task<bool> SetAllowPersonalNarrationsAsync(int storyId, bool allow, CancellationToken ct = default);

    /// <summary>
    /// Release one unreleased chapter now. No-op for already-open chapters.
    /// </summary>
    Task<bool> ReleaseChapterAsync(int storyId, int chapterId, CancellationToken ct = default);

    /// <summary>
    /// Post-publish serialization edit.
    /// </summary>
    Task<bool> SetStorySerializationAsync(int storyId, bool isSerialized,
                                          DateTime? nextInstallmentExpectedAt,
                                          CancellationToken ct = default);

    /// <summary>
    /// Convert a published story into a Serial Story post-publish. The action is one-way.
    /// </summary>
    Task<bool> ConvertStoryToSerialAsync(int storyId,
                                         DateTime? nextInstallmentExpectedAt = null,
                                         CancellationToken ct = default);

    /// <summary>
    /// Subscribe the current user to a serial story's
    /// new-chapter notifications. Auth required.
    /// </summary>
    Task<bool> SubscribeToStoryAsync(int storyId, CancellationToken ct = default);

    Task<bool> UnsubscribeFromStoryAsync(int storyId, CancellationToken ct = default);

    Task<bool> IsSubscribedToStoryAsync(int storyId, CancellationToken ct = default);

    /// <summary>
    /// Author-side tag autocomplete. Prefix match against the master Tags pool,
    /// ranked by usage. Auth required.
    /// </summary>
    Task<IReadOnlyList<TagDto>> SearchTagsAsync(string query, int limit = 10, CancellationToken ct = default);

    /// <summary>Ask the server to generate a blurb. Tone must
    /// match the server-side <c>GenerationTone</c> enum.</summary>
    Task<bool> GenerateDraftDescriptionAsync(int draftId, string tone, CancellationToken ct = default);

    /// <summary>Poll cover-generation state.</summary>
    Task<CoverGenerationStatusDto> GetCoverStatusAsync(int draftId, CancellationToken ct = default);

    /// <summary>
    /// Get the author's current cover variants with SAS URLs and the active BlobName.
    /// </summary>
    Task<CoverCandidatesListDto> GetDraftCoversAsync(int draftId, CancellationToken ct = default);

    /// <summary>
    /// Kick off a cover generation round. Pass <c>useCategoryContext=false</c> to opt out
    /// of the category blend.
    /// </summary>
    Task<GenerateCoversResponseDto> GenerateDraftCoversAsync(int draftId, string tone,
                                                             string refinement,
                                                             bool useCategoryContext,
                                                             string customText,
                                                             bool? useDescription = null,
                                                             bool transparent = false,
                                                             bool composeFullCover = false,
                                                             CancellationToken ct = default);

    /// <summary>
    /// Guarantee the draft has exactly one cover (fallback or generated); idempotent.
    /// </summary>
    Task<EnsureCoverResponseDto> EnsureDraftCoverAsync(int draftId, CancellationToken ct = default);

    /// <summary>
    /// Promote a specific cover variant to the active cover. Returns the new
    /// active BlobName on success.
    /// </summary>
    Task<string?> SelectDraftCoverAsync(int draftId, int candidateId, CancellationToken ct = default);

    /// <summary>
    /// List every available category cover for the draft's category, bundled with
    /// the resolved default + currently-picked blob.
    /// </summary>
    Task<CategoryCoversListDto> GetCategoryCoversAsync(int draftId, CancellationToken ct = default);

    /// <summary>
    /// Set the category cover for the draft. Passing an empty or null
    /// <paramref name="blobName"/> resets to the default. Returns the resolved blob name.
    /// </summary>
    Task<string?> SetCategoryCoverAsync(int draftId, string? blobName, CancellationToken ct = default);

    /// <summary>
    /// Upload a custom cover directly to a draft.
    /// </summary>
    Task<CoverUploadResult> UploadCoverAsync(int draftId, Stream fileStream, string fileName, CancellationToken ct = default);

    /// <summary>
    /// Get the current cover design document and history for the author's own story.
    /// </summary>
    Task<CoverDesignStateDto> GetCoverDesignAsync(int storyId, CancellationToken ct = default);

    /// <summary>
    /// Save a cover design document.
    /// </summary>
    Task<SaveCoverDesignResponseDto> SaveCoverDesignAsync(int storyId, string documentJson, CancellationToken ct = default);

    /// <summary>
    /// Upload a background image as part of a cover design.
    /// </summary>
    Task<CoverUploadResult> UploadCoverDesignBackgroundAsync(int storyId, Stream content, string fileName);

    /// <summary>
    /// Restore a historical revision as the active document.
    /// </summary>
    Task<RestoreCoverDesignResponseDto> RestoreCoverDesignRevisionAsync(
        int storyId, int revisionId, CancellationToken ct = default);

    /// <summary>
    /// Render-only a draft cover document. Persists nothing. Returns the render
    /// as a base64 data URI.
    /// </summary>
    Task<CoverDesignPreviewResult> PreviewCoverDesignAsync(
        int storyId, string documentJson, CancellationToken ct = default);

    /// <summary>
    /// Upload a reference image for a draft's cover design. Returns the blob name.
    /// </summary>
    Task<CoverDesignImageUploadResult> UploadCoverDesignImageAsync(
        int draftId, Stream content, string fileName, string contentType, CancellationToken ct = default);

    /// <summary>Upload a user avatar/profile picture (WebP / PNG / JPEG, max 5 MB). Returns the stored blob name.</summary>
    Task<string> UploadAvatarAsync(Stream fileStream, string fileName, string? contentType = null, CancellationToken ct = default);

    /// <summary>
    /// Upload the calling user's profile banner. Server clears any prior banner.
    /// Returns the blob name.
    /// </summary>
    Task<string> UploadProfileCoverAsync(Stream fileStream, string fileName, string? contentType = null,
                                         CancellationToken ct = default);

    /// <summary>
    /// Clear just the calling user's banner (idempotent). The avatar is untouched.
    /// </summary>
    Task<bool> DeleteProfileCoverAsync(CancellationToken ct = default);

    /// <summary>
    /// All the author's profile-info fields in one call — bio, links, location,
    /// profession/hobby selects, gender, interest + tagline.
    /// </summary>
    Task<ProfileDetailsDto?> GetProfileDetailsAsync(int authorId, CancellationToken ct = default);

    /// <summary>
    /// Authors the profile's owner follows, newest-follow first. Paged via
    /// <paramref name="skip"/> and <paramref name="take"/>.
    /// </summary>
    Task<ProfileFollowingDto?> GetAuthorFollowingAsync(int authorId, int skip, int take,
                                                       CancellationToken ct = default);

    /// <summary>
    /// The author's highlighted works, in their chosen order.
    /// </summary>
    Task<IReadOnlyList<ProfileHighlightDto>> GetAuthorHighlightsAsync(int authorId,
                                                                      CancellationToken ct = default);

    /// <summary>
    /// Partial update of the caller's profile-info fields — <c>null</c> leaves a
    /// field untouched, empty string clears it.
    /// </summary>
    Task<bool> UpdateProfileDetailsAsync(UpdateProfileDetailsDto dto, CancellationToken ct = default);

    /// <summary>
    /// Pick the works the author's profile grid leads with.
    /// </summary>
    Task<bool> SetProfileHighlightsAsync(IReadOnlyList<int> storyIds, CancellationToken ct = default);

    /// <summary>Report reading progress for the current user.</summary>
    Task<MyStoryReadingProgressDto?> ReportReadingProgressAsync(int storyId, int percentComplete, bool isCompleted,
                                                                int? page = null, int? chapterId = null,
                                                                int? characterOffset = null,
                                                                int? audioPercentComplete = null,
                                                                bool? isAudioCompleted = null,
                                                                int? listeningChapterId = null,
                                                                double? listeningPositionSeconds = null,
                                                                CancellationToken ct = default);

    /// <summary>Fetch the current user's reading progress for a specific story.</summary>
    Task<MyStoryReadingProgressDto?> GetMyReadingProgressAsync(int storyId, CancellationToken ct = default);

    /// <summary>Fetch all of the current user's reading progress. Empty when nothing persisted yet.</summary>
    Task<IReadOnlyList<StoryWithProgressDto>> GetAllMyReadingProgressAsync(CancellationToken ct = default);

    /// <summary>
    /// Sync locally-cached reading progress to the signed-in account, reporting
    /// <see cref="MergeReadingProgressEntryDto.LocalUpdatedAtUtc"/> so the server
    /// keeps whichever side is more recent. Returns how many
    /// of <paramref name="entries"/> were accepted, or
    /// <c>null</c> when the account is unauthenticated / the request fails.
    /// </summary>
    Task<int?> MergeReadingProgressAsync(IReadOnlyList<MergeReadingProgressEntryDto> entries,
                                         CancellationToken ct = default);    /// <summary>Get the list of available neural voices for a given language and provider.</summary>
    /// <summary>
    /// provider is optional; only language is required.
    /// </summary>
    Task<IReadOnlyList<VoiceDto>> GetVoicesAsync(string language, string? provider = null, CancellationToken ct = default);

    /// <summary>Fetch the sample audio for a voice as a data URI (server-cached).</summary>
    Task<string?> GetVoiceSampleDataUrlAsync(string voiceShortName, CancellationToken ct = default);

    /// <summary>Enable audio playback for a story using the specified voice + engine.</summary>
    Task<bool> EnableAudioForStoryAsync(int storyId, string voiceName, StoryAudioProvider provider = StoryAudioProvider.Azure,
                                        string? model = null, CancellationToken ct = default);

    /// <summary>Regenerate audio for a story with a different voice/engine.</summary>
    Task<bool> RegenerateAudioForStoryAsync(int storyId, string voiceName,
                                            StoryAudioProvider provider = StoryAudioProvider.Azure,
                                            string? model = null,
                                            CancellationToken ct = default);

    /// <summary>Get the audio URL for a story (null if unavailable).</summary>
    Task<StoryAudioDto?> GetStoryAudioAsync(int storyId, int? audioId = null, CancellationToken ct = default);

    /// <summary>Current author's own audio for one of their live stories.</summary>
    Task<StoryAudioDto?> GetMyStoryAudioAsync(int storyId, int? audioId = null, CancellationToken ct = default);

    /// <summary>Whole-story narration overview for one author-owned live story.</summary>
    Task<InstalmentNarrationOverviewDto?> GetInstalmentNarrationAsync(
        int storyId, CancellationToken ct = default);

    /// <summary>Narrate the committed story metadata plus any outstanding chapters.</summary>
    Task<NarrateInstalmentsOutcome> NarrateInstalmentsAsync(
        int storyId, NarrateInstalmentsRequestDto request,
        CancellationToken ct = default);

    /// <summary>Stream audio for a chapter (author preview stream).</summary>
    Task<Stream?> GetChapterAudioStreamAsync(int storyId, int chapterId, int? audioId = null,
                                             CancellationToken ct = default);

    // Audio discovery
    Task<IReadOnlyList<StoryDto>> GetAudioStoriesAsync(string language, int limit = 8,
                                                       CancellationToken ct = default, bool? includeAi = null);
    /// <summary>
    /// Nullable, so a day without a pick comes back as null.
    /// </summary>
    Task<StoryOfTheDayDto?> GetStoryOfTheDayAsync(string language, CancellationToken ct = default);
    /// <summary>
    /// anonId is optional, and ct precedes includeAi, so includeAi is passed by name.
    /// </summary>
    Task<IReadOnlyList<StoryDto>> GetRecommendedAudioStoriesAsync(string language, int limit = 10,
                                                                  string? anonId = null,
                                                                  CancellationToken ct = default,
                                                                  bool? includeAi = null);

    /// <summary>Admin: regenerate the audio of one story.</summary>
    Task<AdminRegenerateAudioResult> AdminRegenerateAudioAsync(int storyId, CancellationToken ct = default);

    // Assistant
    Task<AssistantSessionDto?> GetAssistantSessionAsync(string deviceId, CancellationToken ct = default);
    /// <summary>
    /// Records consent with no payload; only a bool comes back.
    /// </summary>
    Task<bool> PostAssistantConsentAsync(CancellationToken ct = default);

    // Search index administration
    Task<SearchIndexOperationStartDto?> ReindexSearchAsync(CancellationToken ct = default);
    /// <summary>
    /// Statistics for the search index; nullable on failure.
    /// </summary>
    Task<SearchIndexStatsDto?> GetSearchStatsAsync(CancellationToken ct = default);
    /// <summary>
    /// Starts an operation; progress is read back through GetSearchOperationAsync using the
    /// returned start DTO.
    /// </summary>
    Task<SearchIndexOperationStartDto?> PurgeSearchOrphansAsync(CancellationToken ct = default);
    /// <summary>
    /// Starts a full rebuild as an operation, as with the reindex.
    /// </summary>
    Task<SearchIndexOperationStartDto?> RebuildSearchIndexAsync(CancellationToken ct = default);
    /// <summary>
    /// Polls one operation by its id.
    /// </summary>
    Task<SearchIndexOperationDto?> GetSearchOperationAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// take defaults to 10 operations.
    /// </summary>
    Task<IReadOnlyList<SearchIndexOperationDto>> ListSearchOperationsAsync(int take = 10, CancellationToken ct = default);

    /// <summary>
    /// Lists voices that are no longer available from that provider.
    /// </summary>
    Task<IReadOnlyList<RemovedElevenLabsVoiceDto>> GetRemovedElevenLabsVoicesAsync(CancellationToken ct = default);

    // User Onboarding
    /// <summary>Get profile completion status for the current user.</summary>
    Task<ProfileCompletionStatusDto> GetProfileCompletionStatusAsync(CancellationToken ct = default);
    /// <summary>Complete initial profile (names + dates + favorite categories).</summary>
    Task<ProfileCompletionStatusDto> CompleteProfileAsync(CompleteProfileRequestDto request, CancellationToken ct = default);
    /// <summary>Update extended profile data (address + favorite music genres).</summary>
    Task<ProfileCompletionStatusDto> UpdateExtendedProfileAsync(UpdateExtendedProfileRequestDto request, CancellationToken ct = default);
    /// <summary>Get the current user's favorite categories.</summary>
    Task<IReadOnlyList<int>> GetFavoriteCategoriesAsync(CancellationToken ct = default);
    /// <summary>Replace the current user's favorite categories.</summary>
    Task<IReadOnlyList<int>> UpdateFavoriteCategoriesAsync(IReadOnlyList<int> categoryIds, CancellationToken ct = default);

    // Personal settings
    Task<UpdateThemeRequestDto?> GetThemeAsync(CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> PutThemeAsync(UpdateThemeRequestDto request, CancellationToken ct = default);
    /// <summary>
    /// Nullable, so an unset or failed read comes back as null.
    /// </summary>
    Task<AiContentPreferenceDto?> GetAiContentPreferenceAsync(CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> PutAiContentPreferenceAsync(AiContentPreferenceDto request, CancellationToken ct = default);
    /// <summary>
    /// The option list for the time-zone picker.
    /// </summary>
    Task<IReadOnlyList<TimeZoneOptionDto>> GetTimeZonesAsync(CancellationToken ct = default);
    /// <summary>
    /// With onlyIfUnset true, a zone the user has already stored is expected to be kept.
    /// </summary>
    Task<bool> SetTimeZoneAsync(string timeZoneId, bool onlyIfUnset, CancellationToken ct = default);
    /// <summary>
    /// language is a plain string.
    /// </summary>
    Task<bool> SetPreferredLanguageAsync(string language, CancellationToken ct = default);
    /// <summary>
    /// Every name part is nullable.
    /// </summary>
    Task<bool> UpdateNamesAsync(string? firstName, string? middleName, string? lastName, CancellationToken ct = default);
    /// <summary>
    /// Returns a bare Task, so callers get no result to check.
    /// </summary>
    Task PrefillSocialNamesAsync(string fullName, CancellationToken ct = default);
    /// <summary>
    /// Returns a fetch-result type rather than a bare DTO.
    /// </summary>
    Task<ApiClaimsFetchResult> GetMyApiClaimsAsync(CancellationToken ct = default);

    // Push tests (admin)
    Task<PushTestResultDto?> SendPushTestToSelfAsync(PushTestRequestDto dto, CancellationToken ct = default);
    /// <summary>
    /// The target email is carried in the request DTO.
    /// </summary>
    Task<PushTestResultDto?> SendPushTestToEmailAsync(PushTestRequestDto dto, CancellationToken ct = default);
    /// <summary>
    /// Sends to everyone; the result type is shared with the self test.
    /// </summary>
    Task<PushTestResultDto?> SendPushTestToAllAsync(PushTestRequestDto dto, CancellationToken ct = default);

    // Text check, reports and moderation settings
    Task<TextCheckOutcome> CheckTextAsync(TextCheckRequestDto dto, CancellationToken ct = default);
    /// <summary>
    /// Nullable result on failure.
    /// </summary>
    Task<SubmitReportResultDto?> SubmitReportAsync(SubmitReportDto dto, CancellationToken ct = default);
    /// <summary>
    /// Filters are optional. Defaults are page 1 and 25 per page.
    /// </summary>
    Task<PagedResult<AdminReportDto>> GetAdminReportsAsync(string? status = null, string? targetKind = null,
                                                           int page = 1, int pageSize = 25,
                                                           CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DecideReportAsync(int reportId, AdminReportDecisionDto dto, CancellationToken ct = default);
    /// <summary>
    /// One threshold per target kind.
    /// </summary>
    Task<IReadOnlyList<ReportThresholdDto>> GetReportThresholdsAsync(CancellationToken ct = default);
    /// <summary>
    /// targetKind is a free string.
    /// </summary>
    Task<bool> UpdateReportThresholdAsync(string targetKind, int threshold, CancellationToken ct = default);
    /// <summary>
    /// Thresholds are keyed by surface and category.
    /// </summary>
    Task<IReadOnlyList<ContentSafetyThresholdDto>> GetContentSafetyThresholdsAsync(CancellationToken ct = default);
    /// <summary>
    /// Both severities are bytes, so the type limits them to 0–255. The pair is updated together
    /// for one surface/category combination.
    /// </summary>
    Task<bool> UpdateContentSafetyThresholdAsync(string surface, string category, byte blockSeverity,
                                                 byte flagSeverity, CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<ModerationHoldSettingsDto?> GetModerationHoldSettingsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the stored settings, or null on failure.
    /// </summary>
    Task<ModerationHoldSettingsDto?> UpdateModerationHoldSettingsAsync(UpdateModerationHoldSettingsDto dto,
                                                                       CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<StoryDeletionSettingsDto?> GetStoryDeletionSettingsAsync(CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> UpdateStoryDeletionSettingsAsync(UpdateStoryDeletionSettingsDto dto, CancellationToken ct = default);

    // Platform analytics
    Task<AnalyticsOverviewDto?> GetAnalyticsOverviewAsync(DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                          CancellationToken ct = default);
    /// <summary>
    /// Both bounds are optional, and null leaves that end unset.
    /// </summary>
    Task<IReadOnlyList<AnalyticsDailyPointDto>> GetAnalyticsVisitsByDayAsync(DateTime? sinceUtc = null,
                                                                             DateTime? untilUtc = null,
                                                                             CancellationToken ct = default);
    /// <summary>
    /// Takes the same optional window.
    /// </summary>
    Task<IReadOnlyList<AnalyticsReadingHeatmapCellDto>> GetAnalyticsReadingHeatmapAsync(DateTime? sinceUtc = null,
                                                                                        DateTime? untilUtc = null,
                                                                                        CancellationToken ct = default);
    /// <summary>
    /// Takes the same optional window.
    /// </summary>
    Task<IReadOnlyList<AnalyticsPlatformSliceDto>> GetAnalyticsPlatformMixAsync(DateTime? sinceUtc = null,
                                                                                DateTime? untilUtc = null,
                                                                                CancellationToken ct = default);
    /// <summary>
    /// Takes the same optional window.
    /// </summary>
    Task<IReadOnlyList<AnalyticsChannelSliceDto>> GetAnalyticsChannelMixAsync(DateTime? sinceUtc = null,
                                                                              DateTime? untilUtc = null,
                                                                              CancellationToken ct = default);
    /// <summary>
    /// Takes the same optional window.
    /// </summary>
    Task<IReadOnlyList<AnalyticsCountrySliceDto>> GetAnalyticsGeoByCountryAsync(DateTime? sinceUtc = null,
                                                                                DateTime? untilUtc = null,
                                                                                CancellationToken ct = default);
    /// <summary>
    /// Nullable result over the optional window.
    /// </summary>
    Task<AnalyticsBotTrafficDto?> GetAnalyticsBotTrafficAsync(DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                              CancellationToken ct = default);
    /// <summary>
    /// Nullable result over the optional window.
    /// </summary>
    Task<AnalyticsVerificationDto?> GetAnalyticsVerificationBreakdownAsync(DateTime? sinceUtc = null,
                                                                           DateTime? untilUtc = null,
                                                                           CancellationToken ct = default);
    /// <summary>
    /// Takes the same optional window.
    /// </summary>
    Task<IReadOnlyList<SocialChannelAnalyticsDto>> GetSocialChannelsAsync(DateTime? sinceUtc = null,
                                                                          DateTime? untilUtc = null,
                                                                          CancellationToken ct = default);
    /// <summary>
    /// Takes the same optional window.
    /// </summary>
    Task<IReadOnlyList<SocialFollowerSeriesDto>> GetSocialFollowerSeriesAsync(DateTime? sinceUtc = null,
                                                                              DateTime? untilUtc = null,
                                                                              CancellationToken ct = default);
    /// <summary>
    /// Nullable result over the optional window.
    /// </summary>
    Task<SocialPostActivityDto?> GetSocialPostActivityAsync(DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                            CancellationToken ct = default);
    /// <summary>
    /// Takes the same optional window.
    /// </summary>
    Task<IReadOnlyList<AnalyticsCategoryReadingDto>> GetAnalyticsReadingByCategoryAsync(DateTime? sinceUtc = null,
                                                                                        DateTime? untilUtc = null,
                                                                                        CancellationToken ct = default);
    /// <summary>
    /// Takes the same optional window.
    /// </summary>
    Task<IReadOnlyList<AnalyticsCategoryEngagementDto>> GetAnalyticsEngagementByCategoryAsync(DateTime? sinceUtc = null,
                                                                                              DateTime? untilUtc = null,
                                                                                              CancellationToken ct = default);
    /// <summary>
    /// Nullable result over the optional window.
    /// </summary>
    Task<AnalyticsReadingSpeedDto?> GetAnalyticsReadingSpeedAsync(DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                                  CancellationToken ct = default);
    /// <summary>
    /// limit defaults to 10 stories.
    /// </summary>
    Task<IReadOnlyList<AnalyticsTopStoryDto>> GetAnalyticsTopStoriesAsync(DateTime? sinceUtc = null,
                                                                          DateTime? untilUtc = null,
                                                                          int limit = 10,
                                                                          CancellationToken ct = default);
    /// <summary>
    /// Nullable result over the optional window.
    /// </summary>
    Task<AnalyticsPremiumSplitDto?> GetAnalyticsPremiumSplitAsync(DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                                  CancellationToken ct = default);
    /// <summary>
    /// Nullable result over the optional window.
    /// </summary>
    Task<AnalyticsPremiumFunnelDto?> GetAnalyticsPremiumFunnelAsync(DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                                    CancellationToken ct = default);
    /// <summary>
    /// scope is a free string; id is optional within it.
    /// </summary>
    Task<AnalyticsExplorerNodeDto?> GetAnalyticsExplorerNodeAsync(string scope, int? id = null,
                                                                  DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                                  CancellationToken ct = default);

    // Author insights
    Task<AnalyticsExplorerNodeDto?> GetAuthorInsightsNodeAsync(string scope, int? id = null,
                                                               DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                               CancellationToken ct = default);
    /// <summary>
    /// scope and id select the subject, as in GetAuthorInsightsNodeAsync.
    /// </summary>
    Task<IReadOnlyList<AnalyticsReadingHeatmapCellDto>> GetAuthorInsightsHeatmapAsync(string scope, int? id = null,
                                                                                      DateTime? sinceUtc = null,
                                                                                      DateTime? untilUtc = null,
                                                                                      CancellationToken ct = default);
    /// <summary>
    /// Takes the same scope, id and window parameters.
    /// </summary>
    Task<IReadOnlyList<AnalyticsPlatformSliceDto>> GetAuthorInsightsPlatformMixAsync(string scope, int? id = null,
                                                                                     DateTime? sinceUtc = null,
                                                                                     DateTime? untilUtc = null,
                                                                                     CancellationToken ct = default);
    /// <summary>
    /// Takes the same scope, id and window parameters.
    /// </summary>
    Task<IReadOnlyList<AnalyticsCountrySliceDto>> GetAuthorInsightsGeoAsync(string scope, int? id = null,
                                                                            DateTime? sinceUtc = null,
                                                                            DateTime? untilUtc = null,
                                                                            CancellationToken ct = default);
    /// <summary>
    /// Nullable result for the scoped subject.
    /// </summary>
    Task<AnalyticsReadVsListenDto?> GetAuthorInsightsReadVsListenAsync(string scope, int? id = null,
                                                                       DateTime? sinceUtc = null,
                                                                       DateTime? untilUtc = null,
                                                                       CancellationToken ct = default);
    /// <summary>
    /// Nullable result for the scoped subject.
    /// </summary>
    Task<AnalyticsReadingSpeedDto?> GetAuthorInsightsReadingSpeedAsync(string scope, int? id = null,
                                                                       DateTime? sinceUtc = null,
                                                                       DateTime? untilUtc = null,
                                                                       CancellationToken ct = default);
    /// <summary>
    /// bucket is a free string defaulting to "day"; the type does not restrict it to known values.
    /// </summary>
    Task<IReadOnlyList<AnalyticsReadingTrendPointDto>> GetAuthorInsightsTrendAsync(string scope, int? id = null,
                                                                                   string bucket = "day",
                                                                                   DateTime? sinceUtc = null,
                                                                                   DateTime? untilUtc = null,
                                                                                   CancellationToken ct = default);
    /// <summary>
    /// Returns a plain int rather than a nullable DTO, so this signature has no null case like the
    /// other insight calls have.
    /// </summary>
    Task<int> GetAuthorInsightsReadOnAsync(string scope, int? id = null,
                                           DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                           CancellationToken ct = default);
    /// <summary>
    /// Takes the same scope, id and window parameters.
    /// </summary>
    Task<IReadOnlyList<AnalyticsTrafficSourceSliceDto>> GetAuthorInsightsTrafficSourceAsync(string scope, int? id = null,
                                                                                            DateTime? sinceUtc = null,
                                                                                            DateTime? untilUtc = null,
                                                                                            CancellationToken ct = default);
    /// <summary>
    /// Nullable result for the scoped subject.
    /// </summary>
    Task<AnalyticsReaderDemographicsDto?> GetAuthorInsightsDemographicsAsync(string scope, int? id = null,
                                                                             DateTime? sinceUtc = null,
                                                                             DateTime? untilUtc = null,
                                                                             CancellationToken ct = default);
    /// <summary>
    /// Takes no scope, id or time window, unlike the other author-insight calls.
    /// </summary>
    Task<AnalyticsRatingDemographicsDto?> GetAuthorInsightsRatingDemographicsAsync(CancellationToken ct = default);
    /// <summary>
    /// Like the rating breakdown, this takes no scope, id or time window.
    /// </summary>
    Task<AnalyticsFollowDemographicsDto?> GetAuthorInsightsFollowDemographicsAsync(CancellationToken ct = default);

    /// <summary>
    /// The platform-wide counterpart of the author read-versus-listen call.
    /// </summary>
    Task<AnalyticsReadVsListenDto?> GetAnalyticsReadVsListenAsync(DateTime? sinceUtc = null, DateTime? untilUtc = null,
                                                                  CancellationToken ct = default);
    /// <summary>
    /// Takes no time window.
    /// </summary>
    Task<AnalyticsCoverageDto?> GetAnalyticsCoverageAsync(CancellationToken ct = default);
    /// <summary>
    /// Takes no time window.
    /// </summary>
    Task<IReadOnlyList<AnalyticsCategoryCoverageDto>> GetAnalyticsCoverageByCategoryAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<AnalyticsSaltDto?> GetAnalyticsSaltAsync(CancellationToken ct = default);
    /// <summary>
    /// Events go up as one batch; only a bool comes back.
    /// </summary>
    Task<bool> SubmitAnalyticsEventsAsync(SubmitAnalyticsBatchDto batch, CancellationToken ct = default);
    /// <summary>
    /// Keyed by author id with an optional window.
    /// </summary>
    Task<IReadOnlyList<AnalyticsAuthorStoryInsightDto>> GetAuthorInsightsAsync(int authorId,
                                                                               DateTime? sinceUtc = null,
                                                                               DateTime? untilUtc = null,
                                                                               CancellationToken ct = default);

    // Admin dashboard
    Task<DashboardModerationQueueDto?> GetDashboardModerationQueueAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<DashboardModerationThroughputDto?> GetDashboardModerationThroughputAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<DashboardVoiceQueueDto?> GetDashboardVoiceQueueAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<DashboardRevenueQueueDto?> GetDashboardRevenueQueueAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<DashboardRevenueSnapshotDto?> GetDashboardRevenueSnapshotAsync(CancellationToken ct = default);

    // Recommendations
    Task<IReadOnlyList<RecommendationDto>> GetMyRecommendationsAsync(int take = 10, CancellationToken ct = default,
                                                                     bool? includeAi = null);
    /// <summary>
    /// take defaults to 8. ct precedes includeAi.
    /// </summary>
    Task<IReadOnlyList<RecommendationDto>> GetReadersAlsoEnjoyedAsync(int storyId, int take = 8,
                                                                      CancellationToken ct = default,
                                                                      bool? includeAi = null);
    /// <summary>
    /// take defaults to 10. ct precedes includeAi.
    /// </summary>
    Task<IReadOnlyList<RecommendationDto>> GetPopularRecommendationsAsync(int take = 10, CancellationToken ct = default,
                                                                          bool? includeAi = null);

    /// <summary>Stream the signed-in reader's GDPR export (a JSON document). Null on 401.</summary>
    Task<Stream?> OpenPersonalDataExportAsync(CancellationToken ct = default);

    /// <summary>Erase the signed-in reader's identifiable data (GDPR art. 17). Null on 401.</summary>
    Task<PersonalDataErasureResultDto?> ErasePersonalDataAsync(CancellationToken ct = default);

    /// <summary>Live status of the current user's account deletion (Undo banner); null = none pending, safe to act.</summary>
    Task<DeletionStatusDto?> GetDeletionStatusAsync(CancellationToken ct = default);

    /// <summary>Author earnings balance.</summary>
    Task<EarningsBalanceDto?> GetEarningsBalanceAsync(int authorId, CancellationToken ct = default);

    /// <summary>Formal monthly statement for one author.</summary>
    Task<MonthlyStatementDto?> GetMonthlyStatementAsync(int authorId, int year, int month,
                                                        CancellationToken ct = default);

    /// <summary>The month's statement as a PDF. Null on failure.</summary>
    Task<byte[]?> DownloadStatementPdfAsync(int authorId, int year, int month, CancellationToken ct = default);

    /// <summary>Admin: recent reconciliation runs.</summary>
    Task<IReadOnlyList<ReconciliationRunSummaryDto>> GetReconciliationRunsAsync(int months = 6,
                                                                               CancellationToken ct = default);

    /// <summary>Admin: payout batches, optionally filtered by status.</summary>
    Task<IReadOnlyList<AdminPayoutBatchRowDto>> GetAdminPayoutsAsync(int months = 6, string? status = null,
                                                                     CancellationToken ct = default);

    /// <summary>
    /// One author's realized revenue allocated per story. Empty list for
    /// someone who is not an author or has no allocated revenue.
    /// </summary>
    Task<IReadOnlyList<AuthorStoryEarningsDto>> GetAuthorStoryEarningsAsync(
        int authorId, CancellationToken ct = default);

    /// <summary>
    /// One story's realized revenue per month for a single author.
    /// </summary>
    Task<IReadOnlyList<AuthorStoryMonthEarningsDto>> GetStoryMonthlyEarningsAsync(int authorId, int storyId,
                                                                                  CancellationToken ct = default);

    /// <summary>How one author's revenue was attributed.</summary>
    Task<AuthorAttributionExplainabilityDto?> GetAttributionExplainabilityAsync(int authorId,
                                                                                CancellationToken ct = default);

    /// <summary>
    /// Realized ad-versus-premium split for one author.
    /// </summary>
    Task<AuthorAdPremiumSplitDto?> GetAdPremiumSplitAsync(int authorId, CancellationToken ct = default);

    /// <summary>
    /// Realized story-level premium decomposition for one author.
    /// </summary>
    Task<AuthorStoryPremiumDto?> GetStoryPremiumSplitAsync(int authorId, CancellationToken ct = default);

    /// <summary>The author's direct-payout bank account.</summary>
    Task<PayoutAccountDto?> GetPayoutAccountAsync(CancellationToken ct = default);

    /// <summary>Direct-payout batches for one author with the fee/net breakdown.</summary>
    Task<IReadOnlyList<PayoutBatchDto>> GetPayoutsAsync(int authorId, CancellationToken ct = default);

    /// <summary>Start the member's direct-payout onboarding and
    /// return the authorisation URL.</summary>
    Task<StartOnboardingResponse?> StartPayoutOnboardingAsync(StartOnboardingRequest request,
                                                              CancellationToken ct = default);

    /// <summary>Store the author's VAT-ID (B2B reverse charge) and re-derive VAT treatment.</summary>
    Task<SetVatIdResponse?> SetVatIdAsync(SetVatIdRequest request, CancellationToken ct = default);

    /// <summary>Store the author's payout address + country for tax documents and warnings.</summary>
    Task<PayoutAccountDto?> SetPayoutAddressAsync(SetPayoutAddressRequest request, CancellationToken ct = default);

    /// <summary>Record whether the tax questionnaire was completed.</summary>
    Task<PayoutAccountDto?> SetTaxFormStatusAsync(bool completed, CancellationToken ct = default);

    /// <summary>Re-fetch the account's verification state.</summary>
    Task<PayoutAccountDto?> RefreshPayoutAccountAsync(CancellationToken ct = default);

    // Admin / audit surfaces.

    /// <summary>
    /// Admin/Moderator: revenue-allocation audit log with optional
    /// filters. The event type is passed through as free text.
    /// </summary>
    Task<IReadOnlyList<AdminAuditLogRowDto>> GetAdminAuditLogAsync(
        string? type = null,
        int? subjectAuthorId = null,
        DateTime? fromUtc = null,
        DateTime? toUtc = null,
        int? limit = null,
        CancellationToken ct = default);

    /// <summary>
    /// Admin/Moderator: one author's recent earnings + account/payout state +
    /// open review counts for the drill-down panel.
    /// </summary>
    Task<AdminAuthorDrillDownDto?> GetAdminAuthorDrillDownAsync(int authorId,
                                                               CancellationToken ct = default);

    /// <summary>Admin/Moderator: ledger-adjustment proposals (optionally by status).</summary>
    Task<IReadOnlyList<LedgerAdjustmentProposalDto>> GetAdminLedgerAdjustmentsAsync(
        string? status = null, CancellationToken ct = default);

    /// <summary>Create a double-entry ledger-adjustment proposal.</summary>
    Task<LedgerAdjustmentProposalDto?> CreateLedgerAdjustmentAsync(
        CreateLedgerAdjustmentRequest request, CancellationToken ct = default);

    /// <summary>Approve a proposal (dual control — reviewer must differ from submitter).</summary>
    Task<LedgerAdjustmentProposalDto?> ApproveLedgerAdjustmentAsync(
        Guid proposalId, CancellationToken ct = default);

    /// <summary>Reject a proposal.</summary>
    Task<LedgerAdjustmentProposalDto?> RejectLedgerAdjustmentAsync(
        Guid proposalId, CancellationToken ct = default);

    /// <summary>Close an author account under dual control (requires a review note).</summary>
    Task<CloseAuthorAccountResponse?> CloseAuthorAccountAsync(int authorId,
                                                              CloseAuthorAccountRequest request,
                                                              CancellationToken ct = default);

    /// <summary>Admin/Moderator: author disputes (optionally by status), review queue.</summary>
    Task<IReadOnlyList<AuthorDisputeDto>> GetAdminDisputesAsync(string? status = null,
                                                                CancellationToken ct = default);

    /// <summary>Admin/Moderator: one dispute with its review trail.</summary>
    Task<AuthorDisputeDto?> GetAdminDisputeAsync(Guid disputeId, CancellationToken ct = default);

    /// <summary>Accept a dispute.</summary>
    Task<AuthorDisputeDto?> AcceptAdminDisputeAsync(Guid disputeId,
                                                    AcceptAuthorDisputeRequest request,
                                                    CancellationToken ct = default);

    /// <summary>Reject a dispute.</summary>
    Task<AuthorDisputeDto?> RejectAdminDisputeAsync(Guid disputeId,
                                                    RejectAuthorDisputeRequest request,
                                                    CancellationToken ct = default);

    /// <summary>Admin/Moderator: fraud-review queue (optionally by status).</summary>
    Task<IReadOnlyList<FraudReviewItemDto>> GetFraudReviewAsync(string? status = null,
                                                                CancellationToken ct = default);

    /// <summary>Admin/Moderator: one flagged item's full detail.</summary>
    Task<FraudReviewItemDto?> GetFraudReviewDetailAsync(Guid flaggedId,
                                                        CancellationToken ct = default);

    /// <summary>Approve a fraud review.</summary>
    Task<FraudReviewItemDto?> ApproveFraudReviewAsync(Guid flaggedId,
                                                      ApproveFraudReviewRequest request,
                                                      CancellationToken ct = default);

    /// <summary>Reject a fraud review.</summary>
    Task<FraudReviewItemDto?> RejectFraudReviewAsync(Guid flaggedId,
                                                     RejectFraudReviewRequest request,
                                                     CancellationToken ct = default);

    /// <summary>Portal: the caller's own disputes with their review trail.</summary>
    Task<IReadOnlyList<AuthorDisputeDto>> GetAuthorDisputesAsync(int authorId,
                                                                 CancellationToken ct = default);

    /// <summary>Portal: submit a dispute against a realized allocation batch.</summary>
    Task<AuthorDisputeDto?> SubmitAuthorDisputeAsync(int authorId,
                                                     SubmitAuthorDisputeRequest request,
                                                     CancellationToken ct = default);

    /// <summary>
    /// Author-self close of the caller's account. Returns the number of
    /// fee lines captured.
    /// </summary>
    Task<long?> CloseAuthorAccountSelfAsync(int authorId, string contentChoice = "KeepPublic",
                                            CancellationToken ct = default);

    // Help / Support corpus. Public reads seed the help hub and FAQ.
    Task<IReadOnlyList<HelpCategoryDto>> GetHelpCategoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable for an unknown slug.
    /// </summary>
    Task<HelpCategoryWithArticlesResponse?> GetHelpCategoryArticlesAsync(string slug, CancellationToken ct = default);
    /// <summary>
    /// Featured articles have no parameters.
    /// </summary>
    Task<IReadOnlyList<HelpArticleDto>> GetFeaturedHelpArticlesAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable for an unknown slug.
    /// </summary>
    Task<HelpArticleDto?> GetHelpArticleAsync(string slug, CancellationToken ct = default);
    /// <summary>
    /// Free-text query.
    /// </summary>
    Task<IReadOnlyList<HelpArticleDto>> SearchHelpArticlesAsync(string query, CancellationToken ct = default);

    // Tour-Guide onboarding progress.

    /// <summary>
    /// One row per builtin tour for the signed-in user, in display order.
    /// </summary>
    Task<TourProgressResponse> GetTourProgressAsync(CancellationToken ct = default);

    /// <summary>
    /// Marks a tour done (completed or skipped); idempotent.
    /// </summary>
    Task CompleteTourAsync(string tourKey, bool skipped, CancellationToken ct = default);

    /// <summary>
    /// Deletes one tour's progress row so its very first step fires again on the next visit.
    /// </summary>
    Task ResetTourAsync(string tourKey, CancellationToken ct = default);

    /// <summary>Deletes every tour-progress row for the signed-in user.</summary>
    Task ResetAllToursAsync(CancellationToken ct = default);

    // Staff help corpus, includes draft rows.
    Task<StaffCategoriesResponse> GetStaffHelpCategoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// The staff variant of the category read; per the heading, drafts are included.
    /// </summary>
    Task<HelpCategoryWithArticlesResponse?> GetStaffHelpCategoryArticlesAsync(string slug, CancellationToken ct = default);
    /// <summary>
    /// Nullable for an unknown slug.
    /// </summary>
    Task<HelpArticleDto?> GetStaffHelpArticleAsync(string slug, CancellationToken ct = default);
    /// <summary>
    /// Staff search over the corpus that includes drafts.
    /// </summary>
    Task<IReadOnlyList<HelpArticleDto>> SearchStaffHelpArticlesAsync(string query, CancellationToken ct = default);
    // FAQ corpus. Distinct from the Help/Support corpus by design.
    Task<IReadOnlyList<FaqCategoryDto>> GetFaqTreeAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable when the ticket is not created.
    /// </summary>
    Task<SupportTicketDto?> CreateSupportTicketAsync(CreateSupportTicketRequest request, CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<PartnerInquiryResultDto?> SubmitPartnerInquiryAsync(PartnerInquiryRequest request, CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<ProductNewsletterSignupResponse?> SubscribeProductNewsletterAsync(ProductNewsletterSignupRequest request, CancellationToken ct = default);

    // Runtime flags and service versions. Admin-only.
    Task<RuntimeFlagsSnapshotDto?> GetRuntimeFlagsAsync(CancellationToken ct = default);
    /// <summary>
    /// The list of service versions.
    /// </summary>
    Task<IReadOnlyList<ServiceVersionDto>> GetServiceVersionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the whole flag snapshot after the change, so callers can replace their local copy
    /// rather than patch one key.
    /// </summary>
    Task<RuntimeFlagsSnapshotDto?> SetRuntimeFlagAsync(string key, FlagState state, CancellationToken ct = default);

    // Public Test-Championship. List is anon-readable; attempts are user-scoped.

    /// <summary>Load the currently published Championship editions.</summary>
    Task<IReadOnlyList<TestChallengeDto>> GetTestChallengesAsync(CancellationToken ct = default);

    /// <summary>Submit a user's response to a championship challenge.</summary>
    /// <returns>The recorded attempt; throws on error.</returns>
    Task<TestChallengeAttemptDto> SubmitTestChallengeAttemptAsync(SubmitTestChallengeAttemptRequest request,
                                                                 CancellationToken ct = default);

    /// <summary>
    /// Load the admin feedback inbox for the Testing Championship attempts.
    /// </summary>
    Task<IReadOnlyList<TestChallengeAttemptAdminDto>> GetTestChallengeAdminFeedbackAsync(int take = 500,
                                                                                         CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Contests
    // -----------------------------------------------------------------

    /// <summary>Anonymous-readable list of currently-published contests (newest first).</summary>
    Task<IReadOnlyList<ContestSummaryDto>> ListPublishedContestsAsync(CancellationToken ct = default);
    /// <summary>Anonymous-readable detail of a published contest by year + slug.</summary>
    Task<ContestDetailDto?> GetPublishedContestAsync(int year, string slug, CancellationToken ct = default);

    /// <summary>Admin: every contest (any status), newest first.</summary>
    Task<IReadOnlyList<ContestAdminListItemDto>> ListAdminContestsAsync(CancellationToken ct = default);
    /// <summary>Admin: one contest with the full edit surface (jury list, all statuses).</summary>
    Task<ContestAdminDto?> GetAdminContestAsync(int id, CancellationToken ct = default);
    /// <summary>Admin: create a contest; null when the server refuses.</summary>
    Task<ContestAdminDto?> CreateAdminContestAsync(SaveContestRequest request, CancellationToken ct = default);
    /// <summary>Admin: update the contest fields. Publishing is a separate action.</summary>
    Task<ContestAdminDto?> UpdateAdminContestAsync(int id, SaveContestRequest request, CancellationToken ct = default);
    /// <summary>Admin: publish, optionally sending a push notification.</summary>
    Task<bool> PublishContestAsync(int id, bool sendPushNotification, CancellationToken ct = default);
    /// <summary>Admin: back to Draft.</summary>
    Task<bool> UnpublishContestAsync(int id, CancellationToken ct = default);
    /// <summary>Admin: hard-delete a contest.</summary>
    Task<bool> DeleteContestAsync(int id, CancellationToken ct = default);
    /// <summary>Admin: replace the ordered jury list.</summary>
    Task<ContestAdminDto?> ReplaceContestJuryAsync(int id,
                                                   IReadOnlyList<SaveContestJuryMemberRequest> jury,
                                                   CancellationToken ct = default);
    /// <summary>Admin: upload a contest image of the given kind.</summary>
    Task<ContestImageUploadResult?> UploadContestImageAsync(int id, string kind, Stream fileStream,
                                                            string fileName, CancellationToken ct = default);
    /// <summary>Admin: clear one slot (idempotent).</summary>
    Task<bool> DeleteContestImageAsync(int id, string kind, CancellationToken ct = default);
    /// <summary>Admin: upload a jury member's portrait.</summary>
    Task<ContestImageUploadResult?> UploadContestJuryPhotoAsync(int juryMemberId, Stream fileStream,
                                                                string fileName, CancellationToken ct = default);
    /// <summary>Admin: clear one member's portrait (idempotent).</summary>
    Task<bool> DeleteContestJuryPhotoAsync(int juryMemberId, CancellationToken ct = default);

    /// <summary>Return the writer-contract acceptance state.</summary>
    Task<WriterTermsAcceptanceDto?> GetWriterTermsAcceptanceAsync(CancellationToken ct = default);

    /// <summary>Record the signed-in writer's acceptance of the
    /// supplied writer-contract version.</summary>
    Task<AcceptWriterTermsResponse?> AcceptWriterTermsAsync(int acceptedVersion, CancellationToken ct = default);

    // Support tickets (own, anonymous by reference, moderator queue).
    Task<IReadOnlyList<SupportTicketDto>> GetMyTicketsAsync(CancellationToken ct = default);
    /// <summary>
    /// One string accepts either a numeric id or a ticket reference, so callers do not need to know
    /// which form they hold.
    /// </summary>
    Task<SupportTicketDetailDto?> GetSupportTicketAsync(string idOrReference, CancellationToken ct = default);
    Task<SupportTicketMessageDto?> AddSupportTicketMessageAsync(int ticketId, CreateSupportTicketMessageRequest request,
                                                                CancellationToken ct = default);
    /// <summary>
    /// The anonymous path needs the reference, the email and the token together; any one alone is
    /// not enough in this signature.
    /// </summary>
    Task<SupportTicketDetailDto?> GetAnonymousSupportTicketAsync(string reference, string email, string token,
                                                                 CancellationToken ct = default);
    /// <summary>
    /// The same three-part key as the anonymous read; the message request type is shared with the
    /// signed-in path.
    /// </summary>
    Task<SupportTicketMessageDto?> AddAnonymousSupportTicketMessageAsync(string reference, string email, string token,
                                                                         CreateSupportTicketMessageRequest request,
                                                                         CancellationToken ct = default);
    /// <summary>
    /// status and topic are nullable filters. Paging is by skip/take (0/50) rather than page
    /// numbers.
    /// </summary>
    Task<ModeratorTicketsPage> GetModeratorTicketsAsync(string? status, string? topic, int skip = 0, int take = 50,
                                                        CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing ticket.
    /// </summary>
    Task<SupportTicketDetailDto?> GetModeratorTicketAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Returns the ticket summary rather than the detail.
    /// </summary>
    Task<SupportTicketDto?> UpdateModeratorTicketAsync(int id, UpdateSupportTicketRequest request,
                                                       CancellationToken ct = default);

    // Help corpus administration.
    Task<IReadOnlyList<HelpCategoryDto>> ListAdminHelpCategoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<HelpCategoryDto?> CreateAdminHelpCategoryAsync(UpsertHelpCategoryRequest req, CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<HelpCategoryDto?> UpdateAdminHelpCategoryAsync(int id, UpsertHelpCategoryRequest req,
                                                        CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdminHelpCategoryAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Both filters are optional.
    /// </summary>
    Task<IReadOnlyList<HelpArticleDto>> SearchAdminHelpArticlesAsync(string? q, int? categoryId,
                                                                     CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing article.
    /// </summary>
    Task<AdminHelpArticleEditDto?> GetAdminHelpArticleAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminHelpArticleEditDto?> CreateAdminHelpArticleAsync(UpsertHelpArticleRequest req,
                                                               CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminHelpArticleEditDto?> UpdateAdminHelpArticleAsync(int id, UpsertHelpArticleRequest req,
                                                               CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdminHelpArticleAsync(int id, CancellationToken ct = default);

    // Legal documents (admin drafts, translation, approval, public read, section overrides).
    Task<IReadOnlyList<AdminLegalDocumentSummaryDto>> ListAdminLegalDocumentsAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing document.
    /// </summary>
    Task<AdminLegalDocumentDto?> GetAdminLegalDocumentAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// The result is wrapped in LegalAdminWriteResult rather than being a nullable DTO, so callers
    /// read the outcome from the wrapper.
    /// </summary>
    Task<LegalAdminWriteResult<AdminLegalDocumentDto>> SaveLegalDocumentDraftAsync(int id,
                                                                                   UpsertLegalDocumentDraftRequest req,
                                                                                   CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<TranslateLegalResponse?> TranslateLegalDocumentAsync(int id, TranslateLegalRequest req,
                                                              CancellationToken ct = default);
    /// <summary>
    /// Returns the approved version, or null.
    /// </summary>
    Task<LegalDocumentVersionDto?> ApproveLegalDocumentAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Lets callers check whether translation is available before offering it.
    /// </summary>
    Task<bool> IsLegalTranslationAvailableAsync(CancellationToken ct = default);
    /// <summary>
    /// The public read is by slug; nullable when missing.
    /// </summary>
    Task<LegalDocumentPublicDto?> GetLegalDocumentAsync(string slug, CancellationToken ct = default);
    /// <summary>
    /// policyGroup scopes the override, so the same document can carry different overrides per
    /// distribution channel group.
    /// </summary>
    Task<LegalAdminWriteResult<IReadOnlyList<LegalDocumentSectionOverrideDto>>> SaveLegalDocumentOverrideAsync(
        int id, GarreLor.Domain.Entities.Legal.LegalContentPolicyGroup policyGroup,
        UpsertLegalDocumentSectionOverrideRequest req, CancellationToken ct = default);
    /// <summary>
    /// The section keys default to null and come in two languages, so a caller can target a section
    /// by its De key, its En key or both.
    /// </summary>
    Task<LegalAdminWriteResult<bool>> DeleteLegalDocumentOverrideAsync(
        int id, GarreLor.Domain.Entities.Legal.LegalContentPolicyGroup policyGroup,
        string? sectionKeyDe = null, string? sectionKeyEn = null, CancellationToken ct = default);

    // FAQ administration.
    Task<IReadOnlyList<AdminFaqCategoryEditDto>> ListAdminFaqCategoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminFaqCategoryEditDto?> CreateAdminFaqCategoryAsync(UpsertFaqCategoryRequest req,
                                                               CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminFaqCategoryEditDto?> UpdateAdminFaqCategoryAsync(int id, UpsertFaqCategoryRequest req,
                                                               CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdminFaqCategoryAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// categoryId is optional.
    /// </summary>
    Task<IReadOnlyList<AdminFaqEditDto>> ListAdminFaqsAsync(int? categoryId, CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminFaqEditDto?> CreateAdminFaqAsync(UpsertFaqRequest req, CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminFaqEditDto?> UpdateAdminFaqAsync(int id, UpsertFaqRequest req, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdminFaqAsync(int id, CancellationToken ct = default);

    // CMS user & role administration.
    Task<AdminUserListPageDto?> ListAdminUsersAsync(string? search, int page, int pageSize,
                                                    CancellationToken ct = default);
    /// <summary>
    /// userId is a string; nullable for a missing user.
    /// </summary>
    Task<AdminUserDetailDto?> GetAdminUserAsync(string userId, CancellationToken ct = default);
    /// <summary>Update the user's first name / last name / display name.</summary>
    Task<bool> UpdateAdminUserProfileAsync(string userId, UpdateAdminUserProfileRequest req,
                                           CancellationToken ct = default);
    /// <summary>Create a password reset ticket for the user.</summary>
    Task<PasswordResetTicketDto?> SendAdminUserPasswordResetAsync(string userId,
                                                                  CancellationToken ct = default);
    /// <summary>
    /// The role catalogue used for assignment.
    /// </summary>
    Task<IReadOnlyList<AdminUserRoleDto>> GetAdminUserRoleCatalogueAsync(CancellationToken ct = default);
    /// <summary>Assign/remove roles.</summary>
    Task<bool> UpdateAdminUserRolesAsync(string userId, UpdateAdminUserRolesRequest req,
                                         CancellationToken ct = default);
    /// <summary>Toggle the per-signal email opt-ins (newsletter / releases /
    /// editorial / marketing).</summary>
    Task<bool> UpdateAdminUserNewsletterAsync(string userId, UpdateAdminUserNewsletterRequest req,
                                              CancellationToken ct = default);
    /// <summary>Block the user everywhere. <paramref name="reason"/> is required.</summary>
    Task<bool> BlockAdminUserAsync(string userId, string reason, CancellationToken ct = default);
    /// <summary>Unblock the user. <paramref name="reason"/> required.</summary>
    Task<bool> UnblockAdminUserAsync(string userId, string reason, CancellationToken ct = default);

    /// <summary>Request account deletion (reason required).</summary>
    Task<AdminUserDeletionResult?> RequestAdminUserDeletionAsync(string userId, string reason, CancellationToken ct = default);

    /// <summary>Cancel a pending account-deletion request (reason required).</summary>
    Task<AdminUserDeletionResult?> CancelAdminUserDeletionAsync(string userId, string reason, CancellationToken ct = default);

    // CMS categories — stories' primary taxonomy.
    Task<IReadOnlyList<AdminCategoryDto>?> ListAdminCategoriesAsync(CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminCategoryDto?> CreateAdminCategoryAsync(UpsertAdminCategoryRequest req,
                                                     CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminCategoryDto?> UpdateAdminCategoryAsync(int id, UpsertAdminCategoryRequest req,
                                                     CancellationToken ct = default);
    /// <summary>
    /// Returns a typed outcome, so callers can tell a populated category apart from other results.
    /// </summary>
    Task<DeleteAdminCategoryOutcome> DeleteAdminCategoryAsync(int id, CancellationToken ct = default);
    /// <summary>Bulk-move a story set before deleting a populated category.</summary>
    Task<ReassignCategoryStoriesResponse?> ReassignAdminCategoryStoriesAsync(
        int sourceId, int targetId, CancellationToken ct = default);

    /// <summary>Drag-and-drop reorder for the admin category tree.</summary>
    Task<bool> ReorderAdminCategoriesAsync(int? parentCategoryId,
                                           IReadOnlyList<int> orderedIds,
                                           CancellationToken ct = default);

    /// <summary>Upload a hero banner for one category.</summary>
    Task<CategoryHeroUploadResult?> UploadCategoryHeroImageAsync(
        int categoryId, Stream content, string fileName, string? contentType,
        CancellationToken ct = default);

    /// <summary>Clear one category's hero banner (idempotent).</summary>
    Task<bool> DeleteCategoryHeroImageAsync(int categoryId, CancellationToken ct = default);

    // CMS discovery collections — hand-curated, ordered story sets.
    Task<IReadOnlyList<AdminCollectionDto>> ListAdminCollectionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminCollectionDto?> CreateAdminCollectionAsync(UpsertAdminCollectionRequest req,
                                                         CancellationToken ct = default);
    /// <summary>
    /// Null on refusal.
    /// </summary>
    Task<AdminCollectionDto?> UpdateAdminCollectionAsync(int id, UpsertAdminCollectionRequest req,
                                                         CancellationToken ct = default);
    /// <summary>
    /// Returns a typed outcome rather than a bool.
    /// </summary>
    Task<DeleteAdminCollectionOutcome> DeleteAdminCollectionAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// The full ordered id list is sent.
    /// </summary>
    Task<bool> ReorderAdminCollectionsAsync(IReadOnlyList<int> orderedIds, CancellationToken ct = default);
    /// <summary>Add → 201, already-member → 200 (idempotent).</summary>
    Task<AddCollectionStoryResult> AddAdminCollectionStoryAsync(int collectionId, int storyId,
                                                                CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> RemoveAdminCollectionStoryAsync(int collectionId, int storyId, CancellationToken ct = default);
    /// <summary>
    /// The full ordered list of story ids is sent; the result is a typed outcome.
    /// </summary>
    Task<ReorderCollectionStoriesOutcome> ReorderAdminCollectionStoriesAsync(
        int collectionId, IReadOnlyList<int> orderedStoryIds, CancellationToken ct = default);

    // CMS social publishing — OAuth connections + posting.
    Task<IReadOnlyList<SocialConnectionDto>> ListSocialConnectionsAsync(CancellationToken ct = default);
    /// <summary>Target slug for the Instagram bio link.</summary>
    Task<string?> GetInstagramBioTargetSlugAsync(string locale, CancellationToken ct = default);
    /// <summary>Picks for the Instagram bio line.</summary>
    Task<BioPicksDto?> GetInstagramBioPicksAsync(string locale, CancellationToken ct = default);
    /// <summary>Begin a Meta OAuth consent handshake. The returned URL is the
    /// provider's authorize endpoint.</summary>
    Task<SocialOAuthStartDto?> StartMetaOAuthAsync(int connectionId, CancellationToken ct = default);
    /// <summary>Connect a Bluesky account with an app password (no OAuth step).</summary>
    Task<bool> ConnectBlueskyAsync(int connectionId, string identifier, string appPassword,
                                   CancellationToken ct = default);
    /// <summary>Switch a connected account between active and off.</summary>
    Task<bool> SetSocialConnectionActiveAsync(int connectionId, bool active, CancellationToken ct = default);
    /// <summary>Toggle the "extra stories" selection for one connection.</summary>
    Task<bool> SetSocialConnectionExtraStoriesAsync(int connectionId, bool enabled,
                                                    CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DisconnectSocialAsync(int connectionId, CancellationToken ct = default);
    /// <summary>Admin "post now".</summary>
    Task<SocialPostNowResultDto?> PostSocialNowAsync(int connectionId, CancellationToken ct = default);
    /// <summary>Audit trail of social posts, newest first. Null bounds = latest rows.</summary>
    Task<IReadOnlyList<SocialPostDto>> ListSocialPostsAsync(DateTime? sinceUtc, DateTime? untilUtc,
                                                            CancellationToken ct = default);

    /// <summary>Pending verified-voice applications awaiting admin review. Empty when none.</summary>
    Task<IReadOnlyList<AdminVoiceRequestRowDto>> GetVoiceRequestsAsync(CancellationToken ct = default);
    /// <summary>Approve an author's verified-voice request. False on failure.</summary>
    Task<bool> ApproveVoiceRequestAsync(int authorId, CancellationToken ct = default);
    /// <summary>Deny an author's verified-voice request. False on failure.</summary>
    Task<bool> DenyVoiceRequestAsync(int authorId, CancellationToken ct = default);

    // Auth0 orphan monitor — proxied through to the backend worker.
    Task<Auth0OrphanListDto?> ListPendingOrphansAsync(CancellationToken ct = default);
    /// <summary>
    /// days sets how far back resolved rows are listed.
    /// </summary>
    Task<Auth0OrphanListDto?> ListResolvedOrphansAsync(int days, CancellationToken ct = default);
    /// <summary>
    /// Returns the updated row, or null.
    /// </summary>
    Task<Auth0OrphanRowDto?> RetryOrphanAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> MarkOrphanResolvedAsync(int id, CancellationToken ct = default);

    // CMS adverts.
    Task<GarreLor.Shared.DTOs.Ads.AdsRuntimeConfigDto?> GetAdsRuntimeConfigAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved configuration, or null.
    /// </summary>
    Task<GarreLor.Shared.DTOs.Ads.AdsRuntimeConfigDto?> SaveAdsRuntimeConfigAsync(
        GarreLor.Shared.DTOs.Ads.SaveAdsRuntimeConfigRequest request, CancellationToken ct = default);
    // app-ads.txt / ads.txt / sellers.json rows.
    Task<IReadOnlyList<GarreLor.Shared.DTOs.Ads.AdsTxtSellerDto>> GetAdsTxtSellersAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved seller row, or null.
    /// </summary>
    Task<GarreLor.Shared.DTOs.Ads.AdsTxtSellerDto?> SaveAdsTxtSellerAsync(
        GarreLor.Shared.DTOs.Ads.SaveAdsTxtSellerRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdsTxtSellerAsync(int id, CancellationToken ct = default);

    /// <summary>Daily analytics digest mail recipients.</summary>
    Task<IReadOnlyList<AnalyticsDigestRecipientDto>> GetAnalyticsDigestRecipientsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved recipient, or null.
    /// </summary>
    Task<AnalyticsDigestRecipientDto?> SaveAnalyticsDigestRecipientAsync(
        SaveAnalyticsDigestRecipientRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAnalyticsDigestRecipientAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Sends the digest immediately; nullable result.
    /// </summary>
    Task<AnalyticsDigestSendResultDto?> SendAnalyticsDigestNowAsync(CancellationToken ct = default);

    /// <summary>Per-category Monetag placement configs.</summary>
    Task<IReadOnlyList<GarreLor.Shared.DTOs.Ads.MonetagZoneDto>> GetMonetagZonesAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved zone, or null.
    /// </summary>
    Task<GarreLor.Shared.DTOs.Ads.MonetagZoneDto?> SaveMonetagZoneAsync(
        GarreLor.Shared.DTOs.Ads.SaveMonetagZoneRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteMonetagZoneAsync(int id, CancellationToken ct = default);

    /// <summary>House ads — service messages/promotions this tenant serves
    /// itself when a placement has no paid campaign.</summary>
    Task<IReadOnlyList<GarreLor.Shared.DTOs.Ads.HouseAdDto>> GetHouseAdsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved ad, or null.
    /// </summary>
    Task<GarreLor.Shared.DTOs.Ads.HouseAdDto?> SaveHouseAdAsync(
        GarreLor.Shared.DTOs.Ads.SaveHouseAdRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteHouseAdAsync(int id, CancellationToken ct = default);

    /// <summary>Per-house-ad served-versus-clicked counters for this tenant over
    /// a recent window (aggregates only).</summary>
    Task<IReadOnlyList<GarreLor.Shared.DTOs.Ads.HouseAdStatsDto>> GetHouseAdStatsAsync(int days = 30, CancellationToken ct = default);

    /// <summary>Count one served house ad — fire-and-forget.</summary>
    Task RecordHouseAdImpressionAsync(int houseAdId, string? placement, string? language,
                                      CancellationToken ct = default);

    /// <summary>Count one house-ad click — fire-and-forget, see
    /// <see cref="RecordHouseAdImpressionAsync"/>.</summary>
    Task RecordHouseAdClickAsync(int houseAdId, string? placement, string? language,
                                 CancellationToken ct = default);

    /// <summary>Resolve a short link (<c>/s/{code}</c>) to its destination. Returns null when the code
    /// is unknown, the service is unavailable, or the call fails.</summary>
    Task<ShortLinkResolveResponseDto?> ResolveShortLinkAsync(string code, string? referrer, string? ipHash,
                                                             string? userAgent, string? deviceClass,
                                                             CancellationToken ct = default);

    /// <summary>Advertica slot placements.</summary>
    Task<IReadOnlyList<GarreLor.Shared.DTOs.Ads.AdverticaSlotDto>> GetAdverticaSlotsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved slot, or null.
    /// </summary>
    Task<GarreLor.Shared.DTOs.Ads.AdverticaSlotDto?> SaveAdverticaSlotAsync(
        GarreLor.Shared.DTOs.Ads.SaveAdverticaSlotRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdverticaSlotAsync(int id, CancellationToken ct = default);

    /// <summary>Advertica zones.</summary>
    Task<IReadOnlyList<GarreLor.Shared.DTOs.Ads.AdverticaZoneDto>> GetAdverticaZonesAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved zone, or null.
    /// </summary>
    Task<GarreLor.Shared.DTOs.Ads.AdverticaZoneDto?> SaveAdverticaZoneAsync(
        GarreLor.Shared.DTOs.Ads.SaveAdverticaZoneRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdverticaZoneAsync(int id, CancellationToken ct = default);

    /// <summary>Google AdSense slots.</summary>
    Task<IReadOnlyList<GarreLor.Shared.DTOs.Ads.AdSenseSlotDto>> GetAdSenseSlotsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved slot, or null.
    /// </summary>
    Task<GarreLor.Shared.DTOs.Ads.AdSenseSlotDto?> SaveAdSenseSlotAsync(
        GarreLor.Shared.DTOs.Ads.SaveAdSenseSlotRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdSenseSlotAsync(int id, CancellationToken ct = default);

    /// <summary>AdMob units — per-language unit ids. A blank unit id disables that placement.</summary>
    Task<IReadOnlyList<GarreLor.Shared.DTOs.Ads.AdMobUnitDto>> GetAdMobUnitsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the saved unit, or null.
    /// </summary>
    Task<GarreLor.Shared.DTOs.Ads.AdMobUnitDto?> SaveAdMobUnitAsync(
        GarreLor.Shared.DTOs.Ads.SaveAdMobUnitRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteAdMobUnitAsync(int id, CancellationToken ct = default);

    /// <summary>Catalog source: every published story grouped by category.</summary>
    Task<HomeCatalogueDto?> GetHomeCatalogueAsync(string? language = null, bool? includeAi = null, CancellationToken ct = default);

    /// <summary>The home "For You" rail — a personalization mix of published stories.</summary>
    /// <param name="anonId">
    /// This device's analytics id. Omit it (or null) when the device has no id yet.
    /// </param>
    Task<PersonalizedHomeDto?> GetPersonalizedHomeAsync(string? language = null, bool? includeAi = null,
                                                        string? anonId = null, CancellationToken ct = default);

    /// <summary>Resolve hydrated stories for an already-issued rail token.</summary>
    Task<IReadOnlyList<StoryDto>> LoadHomeRailAsync(string token, int take = 12,
                                                   CancellationToken ct = default);

    /// <summary>Full-feed "more" page for the load-more entry. Null on any failure;
    /// an empty page is the legitimate end.</summary>
    Task<HomeRailFeedPageDto?> GetHomeRailFeedPageAsync(int page, CancellationToken ct = default);

    /// <summary>The curated home hero, identical on web and mobile.</summary>
    Task<HomeHeroDto?> GetHomeHeroAsync(string? language = null, bool? includeAi = null,
                                        string? anonId = null, CancellationToken ct = default);

    // Rohtext — text tooling. Admin/Editorial only.
    /// <summary>Account + service diagnostics for the Rohtext admin view.</summary>
    Task<RohtextOverviewDto?> GetRohtextOverviewAsync(CancellationToken ct = default);
    /// <summary>AI proposal failures, newest first, capped.</summary>
    Task<IReadOnlyList<RohtextAiFailureDto>> ListRohtextFailuresAsync(CancellationToken ct = default);
    /// <summary>Manual retry of one parked AI proposal. <c>false</c> on any failure.</summary>
    Task<bool> RetryRohtextFailureAsync(int id, CancellationToken ct = default);
    /// <summary>Undelivered messages waiting in the dead-letter subqueue (oldest first).</summary>
    Task<IReadOnlyList<RohtextDlqMessageDto>> ListRohtextDlqAsync(CancellationToken ct = default);
    /// <summary>Replay one dead-letter message onto the work queue by its message id. <c>false</c> on any failure.</summary>
    Task<bool> ReplayRohtextDlqMessageAsync(string messageId, CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Speaker profiles & professional voice-over.
    // -----------------------------------------------------------------

    // Public speakers database.
    Task<IReadOnlyList<SpeakerCardDto>> GetSpeakersAsync(string language, CancellationToken ct = default);
    /// <summary>
    /// Nullable for an unknown slug; language is required.
    /// </summary>
    Task<SpeakerDetailDto?> GetSpeakerAsync(string slug, string language, CancellationToken ct = default);

    // Admin — speakers administration.
    Task<IReadOnlyList<AdminSpeakerDto>?> GetAdminSpeakersAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing speaker.
    /// </summary>
    Task<AdminSpeakerDto?> GetAdminSpeakerAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Returns the new id, or null.
    /// </summary>
    Task<int?> CreateSpeakerAsync(CreateSpeakerDto dto, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> UpdateSpeakerAsync(int id, UpdateSpeakerDto dto, CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<SpeakerInviteResultDto?> InviteSpeakerAsync(int id, InviteSpeakerDto dto,
                                                     CancellationToken ct = default);
    /// <summary>
    /// Keyed by speaker id.
    /// </summary>
    Task<SpeakerInviteResultDto?> ResendSpeakerInviteAsync(int speakerId, CancellationToken ct = default);

    // The external acceptance step (the token is the credential).
    Task<AcceptInviteResultDto?> AcceptSpeakerInviteAsync(string token, CancellationToken ct = default);

    // Client — author role.
    Task<int?> CreateVoiceOfferAsync(CreateVoiceOfferRequestDto dto, CancellationToken ct = default);
    /// <summary>
    /// The caller's own offers.
    /// </summary>
    Task<IReadOnlyList<VoiceOfferSummaryDto>> GetMyVoiceOffersAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable for a missing offer.
    /// </summary>
    Task<VoiceOfferDetailDto?> GetVoiceOfferAsync(int id, CancellationToken ct = default);

    // Speaker — speaker role.
    Task<IReadOnlyList<VoiceOfferSummaryDto>> GetSpeakerInboxAsync(CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> PostOfferMessageAsync(int id, PostOfferMessageDto dto, CancellationToken ct = default);
    /// <summary>
    /// The quote is sent as a DTO; only a bool comes back.
    /// </summary>
    Task<bool> QuoteOfferAsync(int id, SpeakerQuoteDto dto, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> AcceptOfferAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> RejectOfferAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> WithdrawOfferAsync(int id, CancellationToken ct = default);
    /// <summary>Speaker declines the job.</summary>
    Task<bool> DeclineOfferAsync(int id, CancellationToken ct = default);
    /// <summary>Move the booking to InProgress.</summary>
    Task<bool> StartWorkAsync(int id, CancellationToken ct = default);
    /// <summary>Deliver the recorded chapters for the booking.</summary>
    Task<VoiceOfferDeliveryDto?> DeliverWorkAsync(int id,
                                                  IReadOnlyList<VoiceDeliveryUpload> chapters,
                                                  string? notes, CancellationToken ct = default);
    /// <summary>
    /// The revision request carries a DTO.
    /// </summary>
    Task<bool> RequestRevisionAsync(int id, RequestRevisionDto dto, CancellationToken ct = default);
    /// <summary>Approve the delivered work.</summary>
    Task<ApproveVoiceOfferResultDto?> ApproveWorkAsync(int id, CancellationToken ct = default);

    /// <summary>Stream one delivered chapter's audio for in-app preview. Null on 401/403/404.</summary>
    Task<Stream?> GetDeliveryTrackAudioStreamAsync(int offerId, int deliveryId, int chapterId,
                                                   CancellationToken ct = default);

    // Job payment (one-time, distinct from the subscription checkout).
    Task<StartOfferPaymentResultDto?> StartOfferPaymentAsync(int offerId, CancellationToken ct = default);
    /// <summary>
    /// Keyed by offer id.
    /// </summary>
    Task<bool> CancelOfferAsync(int offerId, CancellationToken ct = default);

    // Speaker earnings payout.
    Task<StartSpeakerOnboardingResultDto?> StartSpeakerOnboardingAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<SpeakerPayoutStatusDto?> GetSpeakerPayoutStatusAsync(CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Member voice library & narration.
    // -----------------------------------------------------------------
    /// <summary>The member's personal-voice economy.</summary>
    Task<VoiceEconomyDto?> GetVoiceEconomyAsync(CancellationToken ct = default);

    /// <summary>
    /// The member's voices.
    /// </summary>
    Task<IReadOnlyList<AuthorVoiceDto>> GetAuthorVoicesAsync(CancellationToken ct = default);
    /// <summary>
    /// Nullable on failure.
    /// </summary>
    Task<AuthorVoiceStatusDto?> GetAuthorVoiceStatusAsync(CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> SetDefaultVoiceAsync(int voiceId, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> RenameVoiceAsync(int voiceId, string name, CancellationToken ct = default);

    /// <summary>Submit one recording for optional voice naming.
    /// See <paramref name="idempotencyKey"/> for retry behavior.</summary>
    Task<SubmitRecordingResultDto?> SubmitNarrationRecordingAsync(
        byte[] audio, string contentType,
        int consentVersion, string language, VoiceSampleStats stats,
        bool createNew = false, string? voiceName = null,
        string? idempotencyKey = null, CancellationToken ct = default);

    /// <summary>Lifelike-sample lab submit.</summary>
    Task<VoiceSampleLabResultDto?> PostVoiceSampleLabAsync(
        byte[] audio, string contentType,
        CancellationToken ct = default);

    /// <summary>Delete a named personal voice from the member's library.</summary>
    Task DeleteVoiceAsync(int voiceId, CancellationToken ct = default);

    /// <summary>Accept the processing/retention disclosure for voice
    /// refinement. False = disclosure required.</summary>
    Task<bool> AcceptVoiceConsentAsync(int consentVersion, CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Personal story voice. Failures return false rather than throwing.
    // -----------------------------------------------------------------
    Task<bool> EnableMyVoiceAudioAsync(int storyId, int? voiceId = null,
                                       CancellationToken ct = default);

    /// <summary>The member's demo clip, server-generated. Null on failure.</summary>
    Task<string?> GetOrCreateVoiceDemoAsync(CancellationToken ct = default);

    /// <summary>The member's own voice-demo clip as a playable stream, or null when they have
    /// no stored demo (404).</summary>
    Task<Stream?> GetVoiceDemoAudioStreamAsync(CancellationToken ct = default);

    /// <summary>Ask the team for a re-record cycle.</summary>
    Task<bool> RequestVoiceReRecordAsync(CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Service funding packs.
    // -----------------------------------------------------------------
    Task<CreditBalanceDto?> GetCreditBalanceAsync(CancellationToken ct = default);

    /// <summary>Published, purchasable packs — empty list when none.</summary>
    Task<IReadOnlyList<CreditPackDto>> GetCreditPacksAsync(CancellationToken ct = default);

    /// <summary>One-time-payment session for a pack. Null on refusal.</summary>
    Task<string?> CreateCreditCheckoutSessionAsync(string packId, CancellationToken ct = default);

    /// <summary>Redeem an in-app purchase record toward credits.</summary>
    Task<long?> RedeemCreditIapAsync(string provider, string receipt,
                                     string? productId, CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Voice marketplace. A member share-lists one of their own Ready voices,
    // previews it, and earns money when someone uses it.
    // -----------------------------------------------------------------
    /// <summary>The member's current listings — active and pending only.</summary>
    Task<IReadOnlyList<SharedVoiceListingDto>> GetMySharedVoicesAsync(CancellationToken ct = default);

    /// <summary>Share-list a Ready voice. Null on refusal.</summary>
    Task<SharedVoiceListingDto?> CreateSharedVoiceAsync(int authorVoiceId, int consentVersion,
                                                        CancellationToken ct = default);

    /// <summary>Withdraw one's own listing.</summary>
    Task<bool> UnlistSharedVoiceAsync(int id, CancellationToken ct = default);

    /// <summary>The member's sales and earnings history.</summary>
    Task<SharedVoiceEarningsDto?> GetSharedVoiceEarningsAsync(CancellationToken ct = default);

    /// <summary>Every ACTIVE listing across all members (the marketplace).
    /// Empty list when no one has shared a voice yet.</summary>
    Task<IReadOnlyList<MarketplaceVoiceDto>> GetVoiceMarketplaceAsync(CancellationToken ct = default);

    /// <summary>Demo clip of an ACTIVE listing.
    /// Returns null on non-success / transport failure.</summary>
    Task<Stream?> GetSharedVoiceDemoStreamAsync(int listingId, CancellationToken ct = default);

    /// <summary>Admin review queue — every pending listing, oldest
    /// submitted first. Empty list when nothing is waiting.</summary>
    Task<IReadOnlyList<PendingSharedVoiceDto>> GetPendingSharedVoicesAsync(CancellationToken ct = default);

    /// <summary>Demo clip of any listing by id for the admin
    /// review queue. Returns null on non-success / transport failure.</summary>
    Task<Stream?> GetAdminSharedVoiceDemoStreamAsync(int listingId, CancellationToken ct = default);

    /// <summary>Admin approve → Active.</summary>
    Task<bool> ApproveSharedVoiceAsync(int id, CancellationToken ct = default);

    /// <summary>Admin reject → Rejected with a required reason shown to the
    /// owner.</summary>
    Task<bool> RejectSharedVoiceAsync(int id, string reason, CancellationToken ct = default);

    /// <summary>Admin suspend an ACTIVE listing — pulls it off the public
    /// marketplace without deleting it.</summary>
    Task<bool> SuspendSharedVoiceAsync(int id, string reason, CancellationToken ct = default);

    // -- BabyLovesGrowth draft queue, moderator decisions and admin flags -----

    /// <summary>Draft-review queue page, optionally filtered by lifecycle status and language.</summary>
    Task<BlgArticleListPageDto?> GetBlgArticlesAsync(
        GarreLor.Domain.Entities.BlgArticleStatus? status, string? language, int page, int pageSize, CancellationToken ct = default);

    /// <summary>Full detail for one source-hosted article.</summary>
    Task<BlgArticleDetailResult> GetBlgArticleAsync(long externalId, CancellationToken ct = default);

    /// <summary>
    /// Human moderator decision. <paramref name="reviewedContentHash"/> must echo the
    /// content hash the queue showed (stale-view guard).
    /// </summary>
    Task<BlgArticleDecisionOutcome> DecideBlgArticleAsync(
        long externalId, bool approved, string? reviewedContentHash, CancellationToken ct = default);

    /// <summary>
    /// Explicit admin override for one blocking scanner finding.
    /// </summary>
    Task<bool> OverrideBlgFindingAsync(long externalId, string code, string reason, CancellationToken ct = default);

    /// <summary>Explicit translation rescue for one eligible article.</summary>
    Task<BlgArticleTranslationReattachResult?> ReattachBlgTranslationAsync(long externalId, CancellationToken ct = default);

    /// <summary>Explicit local-publish action for one source-hosted draft.</summary>
    Task<BlgArticlePublishResult?> PublishBlgArticleAsync(long externalId, CancellationToken ct = default);

    /// <summary>
    /// Explicit refresh of a local article from its source.
    /// </summary>
    Task<BlgArticleRepublishResult?> RepublishBlgArticleAsync(long externalId, CancellationToken ct = default);

    /// <summary>
    /// Auto-publish flag state.
    /// </summary>
    Task<GarreLor.Shared.DTOs.BabyLoveGrowth.BlgAutoPublishFlagDto?> GetBlgAutoPublishFlagAsync(CancellationToken ct = default);

    /// <summary>
    /// Flip auto-publish.
    /// </summary>
    Task<GarreLor.Shared.DTOs.BabyLoveGrowth.BlgAutoPublishFlagDto?> SetBlgAutoPublishFlagAsync(bool enabled, CancellationToken ct = default);

    /// <summary>Every blocking-scanner finding that has an admin override flag, with live state.</summary>
    Task<GarreLor.Shared.DTOs.BabyLoveGrowth.BlgOverrideFlagsDto?> GetBlgOverrideFlagsAsync(CancellationToken ct = default);

    /// <summary>
    /// Flip one finding's override switch.
    /// </summary>
    Task<GarreLor.Shared.DTOs.BabyLoveGrowth.BlgOverrideFlagDto?> SetBlgOverrideFlagAsync(string code, bool enabled, CancellationToken ct = default);

    /// <summary>Kill-switch for new social-post drafts from the queue path.</summary>
    Task<GarreLor.Shared.DTOs.BabyLoveGrowth.BlgSocialAutoPostFlagDto?> GetSocialAutoPostFlagAsync(CancellationToken ct = default);

    /// <summary>Flip the social auto-post flag.</summary>
    Task<GarreLor.Shared.DTOs.BabyLoveGrowth.BlgSocialAutoPostFlagDto?> SetSocialAutoPostFlagAsync(bool enabled, CancellationToken ct = default);

    /// <summary>Edit the intro line on a queued social draft.</summary>
    Task<bool> UpdateBlgSocialShareDraftIntroAsync(int draftId, string introText, CancellationToken ct = default);

    /// <summary>Approve + post a queued social draft now.</summary>
    Task<GarreLor.Shared.DTOs.BabyLoveGrowth.BlgSocialShareDraftApproveResult?> ApproveAndPostBlgSocialShareDraftAsync(int draftId, CancellationToken ct = default);

    /// <summary>Dismiss a queued social draft without posting.</summary>
    Task<bool> DismissBlgSocialShareDraftAsync(int draftId, CancellationToken ct = default);

    // Listener side — using someone else's listed voice.
    /// <summary>Use someone else's listed voice on one of one's own
    /// stories. False on refusal.</summary>
    Task<bool> EnableSharedVoiceAudioAsync(int storyId, int listingId, string? idempotencyKey = null, CancellationToken ct = default);

    /// <summary>Create a personal narration of a story with one of the member's voices.</summary>
    Task<int?> CreatePersonalNarrationAsync(int storyId, int voiceId, CancellationToken ct = default);

    /// <summary>Personal renditions for the signed-in member. Empty when none have been created yet.</summary>
    Task<IReadOnlyList<PersonalNarrationDto>> GetMyRenditionsAsync(CancellationToken ct = default);

    /// <summary>Playback metadata for one rendition.</summary>
    Task<PersonalNarrationPlaybackDto?> GetPersonalNarrationAsync(int id, CancellationToken ct = default);

    /// <summary>Creates a share link and returns its URL; null on refusal.</summary>
    Task<string?> ShareRenditionAsync(int id, CancellationToken ct = default);

    /// <summary>Revokes a rendition's share link.</summary>
    Task<bool> UnshareRenditionAsync(int id, CancellationToken ct = default);

    /// <summary>Anonymous — resolves a shared token to its rendition's
    /// playback metadata. Null for rotated or unknown tokens.</summary>
    Task<PersonalNarrationPlaybackDto?> GetSharedNarrationAsync(string token, CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Versioned story narration — named versions of one story's audio.
    // -----------------------------------------------------------------

    /// <summary>Create one named story-audio version.</summary>
    Task<AudioVersionCreateResult?> CreateAudioVersionAsync(
        int storyId, CreateAudioVersionRequest req, CancellationToken ct = default);

    /// <summary>List every story-audio version.</summary>
    Task<IReadOnlyList<AudioVersionDto>> GetAudioVersionsAsync(
        int storyId, CancellationToken ct = default);

    /// <summary>Flip which version plays for this story.</summary>
    Task<bool> ActivateAudioVersionAsync(int storyId, int versionId, CancellationToken ct = default);

    /// <summary>Delete one version.</summary>
    Task<bool> DeleteAudioVersionAsync(int storyId, int versionId, CancellationToken ct = default);

    // Professional voice clone drafts.
    /// <summary>Create a new voice clone draft for this member.</summary>
    Task<PvcDraftDto?> CreatePvcDraftAsync(CancellationToken ct = default);

    /// <summary>Add one sample to a still-draft voice.</summary>
    Task<PvcAddSampleResultDto?> AddPvcSampleAsync(
        int voiceId, byte[] audio, string contentType, CancellationToken ct = default);

    /// <summary>Remove one sample and return the fresh draft.</summary>
    Task<PvcDraftDto?> RemovePvcSampleAsync(int voiceId, int sampleId, CancellationToken ct = default);

    /// <summary>Submit the voice clone. Null = error.</summary>
    Task<PvcSubmitResultDto?> SubmitPvcAsync(int voiceId, CancellationToken ct = default);

    /// <summary>Fetch one verification captcha for this member's voice. Null on error.</summary>
    Task<byte[]?> GetPvcCaptchaAsync(int voiceId, CancellationToken ct = default);

    /// <summary>Submit one verification recording. Null on error.</summary>
    Task<PvcVerifyResultDto?> SubmitPvcVerificationAsync(
        int voiceId, byte[] recording, string contentType, CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Credit Grants (Admin)
    // -----------------------------------------------------------------

    /// <summary>Pack catalogue for the Credit Grants admin dialog.</summary>
    Task<AdminCreditGrantOptionsDto?> GetCreditGrantOptionsAsync(CancellationToken ct = default);

    /// <summary>Grant package-purchase credits to a user.</summary>
    Task<AdminCreditGrantClientResult?> GrantCreditsAsync(
        AdminCreditGrantRequest req, CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Audit log — read the security trail with actor/entity/window filtering.
    // -----------------------------------------------------------------

    /// <summary>One page of audit-trail entries, filtered (none = everything) and
    /// newest-first; a null return is a failure. The page carries a truncation flag
    /// and the full count so the admin surface can flag a trail at the cap.</summary>
    Task<AuditLogPageDto?> GetAuditLogAsync(AuditLogQueryDto q,
                                            CancellationToken ct = default);

    /// <summary>Distinct actor/entity values over the whole trail for the
    /// quick-filter pickers.</summary>
    Task<AuditLogFilterOptionsDto?> GetAuditLogFilterOptionsAsync(
        CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Cover-upgrade log — paginated index of cover-upgrade generations.
    // -----------------------------------------------------------------

    Task<CoverUpgradeLogPageDto?> GetCoverUpgradeLogAsync(
        int skip = 0, int take = 50, CancellationToken ct = default);

    /// <summary>Enqueue a fleet-wide cover-upgrade run. <c>null</c> on every failure branch.</summary>
    Task<CoverUpgradeRunQueuedDto?> QueueCoverUpgradeRunAsync(
        CancellationToken ct = default);

    /// <summary>Enqueue a cover-upgrade regeneration for one story.
    /// <c>null</c> on every failure branch.</summary>
    Task<CoverUpgradeRunQueuedDto?> QueueCoverUpgradeRegenerationAsync(
        int storyId, CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Pseudonyms — pen names. Read is anonymous-friendly; mutations require Bearer.
    // -----------------------------------------------------------------

    /// <summary>List the caller's pen names. Empty list for an author that has
    /// declared none yet.</summary>
    Task<IReadOnlyList<PseudonymDto>> GetMyPseudonymsAsync(CancellationToken ct = default);

    /// <summary>Create a pen name.</summary>
    Task<PseudonymSaveResult> CreatePseudonymAsync(CreatePseudonymDto dto, CancellationToken ct = default);

    /// <summary>Partially update a pen name; null fields keep their current
    /// value.</summary>
    Task<PseudonymSaveResult> UpdatePseudonymAsync(int id, UpdatePseudonymDto dto, CancellationToken ct = default);

    /// <summary>Soft-delete a pen name. The default pen name cannot be deleted.</summary>
    Task<bool> DeletePseudonymAsync(int id, CancellationToken ct = default);

    /// <summary>Undo a soft-delete — restore a trashed pen name.</summary>
    Task<bool> RestorePseudonymAsync(int id, CancellationToken ct = default);

    /// <summary>Upload an avatar image for a pen name
    /// (WebP / PNG / JPEG, max 5 MB). Returns the
    /// stored blob name on success or null on failure.</summary>
    Task<string?> UploadPseudonymAvatarAsync(int id, Stream fileStream, string fileName, string? contentType = null,
                                             CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Multi-factor authentication.
    // -----------------------------------------------------------------

    /// <summary>Account-level MFA posture for the signed-in caller. Returns null
    /// on 401 + transport failure.</summary>
    Task<MfaStatusDto?> GetMfaStatusAsync(CancellationToken ct = default);

    /// <summary>Turn MFA on or off for the account.</summary>
    Task<bool> SetMfaEnabledAsync(bool enabled, CancellationToken ct = default);

    /// <summary>Remove a verified factor by enrollment id.</summary>
    Task<bool> RemoveMfaFactorAsync(string enrollmentId, CancellationToken ct = default);

    /// <summary>Regenerate the MFA recovery code. Returns the NEW plaintext
    /// code on success — UI MUST show it once and never store. Returns
    /// null on failure.</summary>
    Task<string?> RegenerateRecoveryCodeAsync(CancellationToken ct = default);

    // -----------------------------------------------------------------
    // Promo Campaigns.
    // -----------------------------------------------------------------

    /// <summary>The currently-live promo, or <c>null</c> when no promo exists.
    /// Anonymous-friendly.</summary>
    Task<ActivePromoCampaignDto?> GetActivePromoCampaignAsync(CancellationToken ct = default);

    /// <summary>Admin gallery — current and upcoming promos.</summary>
    Task<IReadOnlyList<PromoCampaignDto>> GetPromoCampaignsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns a non-nullable save result.
    /// </summary>
    Task<PromoCampaignSaveResult> CreatePromoCampaignAsync(CreatePromoCampaignDto dto, CancellationToken ct = default);
    /// <summary>
    /// Same result shape as the create.
    /// </summary>
    Task<PromoCampaignSaveResult> UpdatePromoCampaignAsync(int id, UpdatePromoCampaignDto dto, CancellationToken ct = default);

    /// <summary>Admin finance dashboard per reporting month.</summary>
    Task<FinanceOverviewDto?> GetFinanceOverviewAsync(
        DateOnly fromMonth, DateOnly toMonth, CancellationToken ct = default);

    // Recurring cost subscriptions (manual entry).
    Task<IReadOnlyList<CostSubscriptionDto>> GetCostSubscriptionsAsync(
        CancellationToken ct = default);
    /// <summary>
    /// Returns the saved row, or null.
    /// </summary>
    Task<CostSubscriptionDto?> SaveCostSubscriptionAsync(
        SaveCostSubscriptionRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteCostSubscriptionAsync(int id, CancellationToken ct = default);

    // Manual costs + supplier invoice registry.
    Task<IReadOnlyList<SupplierInvoiceDto>> GetSupplierInvoicesAsync(
        CancellationToken ct = default);
    /// <summary>
    /// Returns the saved invoice, or null.
    /// </summary>
    Task<SupplierInvoiceDto?> SaveSupplierInvoiceAsync(
        SaveSupplierInvoiceRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteSupplierInvoiceAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Bounded by a month range given as DateOnly values.
    /// </summary>
    Task<IReadOnlyList<CostEntryDto>> GetManualCostsAsync(
        DateOnly fromMonth, DateOnly toMonth, CancellationToken ct = default);
    /// <summary>
    /// Returns the saved entry, or null.
    /// </summary>
    Task<CostEntryDto?> SaveManualCostAsync(
        SaveManualCostEntryRequest request, CancellationToken ct = default);
    /// <summary>
    /// Only a bool comes back.
    /// </summary>
    Task<bool> DeleteCostEntryAsync(int id, CancellationToken ct = default);

    /// <summary>Proposes a draft invoice. Null on failure.</summary>
    Task<SupplierInvoiceDto?> CreateInvoiceProposalAsync(
        CreateInvoiceProposalRequest request, CancellationToken ct = default);

    /// <summary>Discards a never-issued draft. False when not discarded.</summary>
    Task<bool> DiscardInvoiceDraftAsync(int id, CancellationToken ct = default);

    /// <summary>The monthly finance report as a PDF.</summary>
    Task<byte[]?> DownloadFinanceReportAsync(
        DateOnly fromMonth, DateOnly toMonth, string? language, CancellationToken ct = default);
}
