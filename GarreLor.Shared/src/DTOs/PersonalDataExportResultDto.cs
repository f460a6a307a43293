namespace GarreLor.Shared.DTOs;

// WHY: Lightweight reading-progress snapshot for a single story, embedded in the personal-data export.
// WHY: Captures chapter/percent progress without exposing the internal Id FK.
public sealed record PersonalDataReadingProgressDto(
    int StoryId,
    int PercentComplete,
    bool IsCompleted,
    DateTime? CompletedAt,
    DateTime LastReadAt,
    int? LastReadPage,
    int? LastReadChapterId,
    int? LastReadCharacterOffset,
    int AudioPercentComplete,
    bool IsAudioCompleted,
    DateTime? AudioCompletedAt,
    DateTime? LastListenedAt,
    int? LastListenedChapterId,
    double? LastListenedPositionSeconds);

// WHY: Serializable author-follow entry embedded in the personal-data export.
// WHY: Captures which author the user follows and when, without exposing the internal Id FK.
public sealed record PersonalDataAuthorFollowDto(
    int AuthorId,
    string AuthorSlug,
    string AuthorName,
    DateTime FollowedAt);

// WHY: Serializable story-subscription entry embedded in the personal-data export.
// WHY: Captures which stories the reader subscribed to with notification timestamps.
public sealed record PersonalDataStorySubscriptionDto(
    int StoryId,
    string StorySlug,
    string StoryTitle,
    DateTime SubscribedAt,
    DateTime? LastNotifiedUtc);
