/*
 * Carries one story's display fields and audio flag for a given date and locale.
 */
namespace GarreLor.Shared.DTOs;

public sealed record StoryOfTheDayDto(
    int    StoryId,
    string Slug,
    string Title,
    string AuthorName,
    string Description,
    string CoverUrl,
    bool   HasAudio,
    DateOnly Date,
    string  Locale);
