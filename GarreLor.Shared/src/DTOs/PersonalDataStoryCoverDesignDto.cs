/*
 * Immutable record of one story's cover design: its JSON document, UTC update time, revisions and
 * image URLs, with an optional title.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataStoryCoverDesignDto(
    int StoryId,
    string? StoryTitle,
    string DocumentJson,
    DateTime UpdatedAtUtc,
    IReadOnlyList<PersonalDataStoryCoverDesignRevisionDto> Revisions,
    IReadOnlyList<string> ImageUrls);
