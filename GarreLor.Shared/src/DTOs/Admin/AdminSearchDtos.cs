namespace GarreLor.Shared.DTOs.Admin
{
    /// <summary>POST indexes/rebuild now returns immediately — the work runs in the background
    /// and the admin page polls <c>GET indexes/rebuild/status</c> instead of holding the
    /// HTTP request open for the whole enumeration. <see cref="AlreadyRunning"/> is
    /// true when a rebuild was ALREADY in flight and this POST didn't start a second one.</summary>
    public sealed record SearchIndexOperationStartDto(
        bool AlreadyRunning,
        SearchIndexOperationDto Operation);

    /// <summary>
    /// Result of an orphan purge. When Refused is true, RefusalReason says why and the counts carry
    /// no purge outcome.
    /// </summary>
    public sealed record SearchPurgeOrphansResultDto(
        bool Refused,
        SearchPurgeRefusalReason RefusalReason,
        int Reindexed,
        int OrphansRemoved,
        int IndexCountBefore,
        int IndexCountAfter,
        int KeepSetCount,
        bool IndexKeyListingTruncated);

    /// <summary>
    /// Indexed is the number of entries written by a full rebuild.
    /// </summary>
    public sealed record SearchFullRebuildResultDto(
        int Indexed);

    /// <summary>
    /// One account row in the admin user list. Name, PictureUrl and AuthorSlug may be null, and
    /// AuthorId is null when the account has no author profile.
    /// </summary>
    public class AdminUserListRowDto
    {
        /// <summary>Auth0 <c>user_id</c> (the provider identifier). Named <c>UserId</c> — Auth0-
        /// agnostic — because the Shared module doesn't reference the Auth0 SDK. The API layer
        /// populates it with <c>ApplicationUser.Auth0UserId</c>.</summary>
        public string UserId { get; set; } = string.Empty;
        public string Name { get; set; }
        public string PictureUrl { get; set; }
        public string Email { get; set; } = string.Empty;
        public bool Blocked { get; set; }
        public bool EmailVerified { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? LastLoginAt { get; set; }
        public int LoginsCount { get; set; }
        /// <summary>
        /// Defaults to an empty list rather than null, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public IReadOnlyList<string> RoleNames { get; set; } = Array.Empty<string>();
        public int? AuthorId { get; set; }
        public string AuthorSlug { get; set; }
    }

    /// <summary>
    /// One page of the user list. HasNextPage is carried instead of a total count, so the page does
    /// not depend on knowing how many users exist.
    /// </summary>
    public class AdminUserListPageDto
    {
        public IReadOnlyList<AdminUserListRowDto> Users { get; set; } = Array.Empty<AdminUserListRowDto>();
        public int Page { get; set; }
        public int PageSize { get; set; }
        public bool HasNextPage { get; set; }
    }

    public class AdminUserDetailDto
    {
        /// <summary>
        /// Starts as an empty row, so User is never null even before it is filled in.
        /// </summary>
        public AdminUserListRowDto User { get; set; } = new AdminUserListRowDto();
        /// <summary>
        /// AuthorProfile and Newsletter may be null; BlockHistory defaults to an empty list.
        /// </summary>
        public AdminUserAuthorProfileDto AuthorProfile { get; set; }
        public AdminUserNewsletterDto Newsletter { get; set; }
        public IReadOnlyList<AdminUserBlockEventDto> BlockHistory { get; set; } = Array.Empty<AdminUserBlockEventDto>();
    }

    public class AdminUserAuthorProfileDto
    {
        public int AuthorId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Slug { get; set; } = string.Empty;
        public string Bio { get; set; } = string.Empty;
        public string AvatarUrl { get; set; }
        public bool IsProfileHidden { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? AcceptedTermsAt { get; set; }
        public DateTime? AcceptedPrivacyAt { get; set; }
        /// <summary>
        /// DeletionRequestedAt and DeletionEffectiveAt are null unless a deletion has been
        /// scheduled.
        /// </summary>
        public DateTime? DeletionRequestedAt { get; set; }
        public DateTime? DeletionEffectiveAt { get; set; }
    }

    public class AdminUserNewsletterDto
    {
        public bool DailyEnabled { get; set; }
        public bool WeeklyEnabled { get; set; }
        /// <summary>Normalized short language code (<see cref="GarreLor.Shared.NewsletterLanguages"/>),
        /// e.g. "nl"/"en" — never a regional culture code. Null only if a newsletter row somehow
        /// exists without ever being locale-assigned (subscription flows always set it).</summary>
        public string Locale { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    /// <summary>
    /// Every field here is nullable, so a request can carry only the fields it sets.
    /// </summary>
    public class UpdateAdminUserProfileRequest
    {
        public string Auth0Name { get; set; }
        public string Auth0Email { get; set; }
        public string Bio { get; set; }
    }

    public class UpdateAdminUserRolesRequest
    {
        /// <summary>
        /// Defaults to an empty list, so a request body without roles binds to no roles rather than
        /// null.
        /// </summary>
        public IReadOnlyList<string> RoleNames { get; set; } = Array.Empty<string>();
    }

    public class UpdateAdminUserNewsletterRequest
    {
        public bool DailyEnabled { get; set; }
        public bool WeeklyEnabled { get; set; }
        /// <summary>Accepted but ignored for an EXISTING newsletter subscriber (their locale is
        /// set once at subscribe time and never overwritten here). Only ever applied when an
        /// admin enables a subscription for a user who never subscribed on their own — a botched
        /// OAuth callback or an early registration bug — and even then only to
        /// seed the row when the user has no <c>Language</c> preference yet.</summary>
        public string Locale { get; set; }
    }

    public class BlockAdminUserRequest
    {
        public string Reason { get; set; } = string.Empty;
    }

    public class UnblockAdminUserRequest
    {
        public string Reason { get; set; } = string.Empty;
    }

    public class RequestAdminUserDeletionRequest
    {
        public string Reason { get; set; } = string.Empty;
    }

    public class CancelAdminUserDeletionRequest
    {
        public string Reason { get; set; } = string.Empty;
    }

    /// <summary>
    /// GraceDays is the span from DeletionRequestedAtUtc to DeletionEffectiveAtUtc; for example, a
    /// grace of 30 days puts the effective date 30 days after the request.
    /// </summary>
    public class AdminUserDeletionScheduledDto
    {
        public int AuthorId { get; set; }
        public DateTime DeletionRequestedAtUtc { get; set; }
        public DateTime DeletionEffectiveAtUtc { get; set; }
        public int GraceDays { get; set; }
    }

    public class PasswordResetTicketDto
    {
        public string TicketUrl { get; set; }
    }

    public class ReorderAdminCollectionsRequest
    {
        /// <summary>
        /// The order of the ids in this list is the requested display order.
        /// </summary>
        public List<int> OrderedIds { get; set; } = new();
    }

    public class AddCollectionStoryRequest
    {
        public int StoryId { get; set; }
    }

    public class ReorderCollectionStoriesRequest
    {
        /// <summary>
        /// The order of the story ids in this list is the requested order within the collection.
        /// </summary>
        public List<int> OrderedStoryIds { get; set; } = new();
    }

    public sealed record AdminVoiceRequestRowDto(
        int AuthorId,
        string AuthorName,
        string AuthorSlug,
        DateTime RequestedAtUtc);
}
