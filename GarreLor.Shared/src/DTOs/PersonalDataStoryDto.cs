/*
 * Immutable record of one story's identity, language and publication state; PublishedDate may be
 * null.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataStoryDto(int Id,
    string Slug,
    string Title,
    string Language,
    bool IsPublished,
    bool IsComplete,
    DateTime CreatedAt,
    DateTime? PublishedDate);
