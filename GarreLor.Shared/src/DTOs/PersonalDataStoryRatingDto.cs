namespace GarreLor.Shared.DTOs;

/// <summary>
/// Per-reader story rating row mirroring <c>StoryRating</c>. Reader key omitted for the
/// same reason as <see cref="PersonalDataChapterRatingDto"/>.
/// </summary>
public sealed record PersonalDataStoryRatingDto(
    int StoryId,
    byte Value,
    int ChangeCount,
    DateTime CreatedAt,
    DateTime UpdatedAt);
