/*
 * Immutable record of one chapter completion: chapter and story titles, kind, and first-completion
 * time.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataChapterCompletionDto(
    int ChapterId,
    string ChapterTitle,
    string StoryTitle,
    string Kind,
    DateTime FirstCompletedAt);
