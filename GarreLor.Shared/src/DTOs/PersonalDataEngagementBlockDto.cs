namespace GarreLor.Shared.DTOs;

/// <summary>
/// Engagement/community block of the personal-data export. Collapses every reader-engagement
/// table — reading progress, favourites, subscriptions, likes on story and
/// page comments, search history, and the follow graph — into one DTO.
/// </summary>
public sealed record PersonalDataEngagementBlockDto(
    IReadOnlyList<PersonalDataReadingProgressDto> ReadingProgress,
    IReadOnlyList<int> FavoriteStoryIds,
    IReadOnlyList<PersonalDataStorySubscriptionDto> Subscriptions,
    IReadOnlyList<int> LikedCommentIds,
    IReadOnlyList<int> LikedPageCommentIds,
    IReadOnlyList<string> SearchQueries,
    IReadOnlyList<PersonalDataAuthorFollowDto> Following,
    IReadOnlyList<PersonalDataAuthorFollowDto> Followers);
