/*
 * Carries an author's public profile, counts and account or moderation state as immutable records,
 * with a small record pairing a follow flag and follower count.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// Trailing parameters default to null, false or zero, so callers may omit them; the init-only
/// flags below are set through object initializers or with expressions.
/// </summary>
public record AuthorDto(int Id, string Name, string Slug, string? Role, string? AvatarUrl, string? Bio, string? UserId, int StoryCount, int FollowerCount, IReadOnlyList<string> Languages, string? SubscriptionPlanId = null, DateTime? SubscriptionExpiresAt = null, DateTime? DeletionRequestedAt = null, bool IsDeleted = false, double AverageRating = 0, int NonAiStoryCount = 0, string? FirstName = null, string? LastName = null, bool IsPseudonym = false)
{
    public bool IsProfileHidden { get; init; } = false;
    public bool IsAiImprint { get; init; } = false;
    public int PendingReportCount { get; init; } = 0;
    public DateTime? MembershipTerminationNoticeDate { get; init; } = null;
    public DateTime? DeletionNoticeAt { get; init; } = null;
    public bool AllWorksImported { get; init; } = false;
    public bool HasNoPublishedWorks { get; init; } = false;
    /// <summary>Whether the viewer may edit this author (and see its insights); set by the server.</summary>
    public bool CanEdit { get; init; } = false;
}

public record AuthorFollowStateDto(bool IsFollowing, int FollowerCount);
