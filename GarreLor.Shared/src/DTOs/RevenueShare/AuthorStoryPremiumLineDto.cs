namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// One story's slice of the monthly premium pool. The remainder line
/// (see <c>AuthorStoryPremiumMonthDto.Remainder</c>) carries no story.
/// </summary>
public sealed record AuthorStoryPremiumLineDto(
    int? RootStoryId,
    string? StorySlug,
    string? StoryTitle,
    int MinutesRead,
    int StoriesCompleted,
    long PremiumEurCents);
