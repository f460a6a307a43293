/*
 * Groups matching stories, authors and categories into one read-only search result.
 */
namespace GarreLor.Shared.DTOs;

public record SearchResultsDto(
    IReadOnlyList<StoryDto> Stories,
    IReadOnlyList<AuthorDto> Authors,
    IReadOnlyList<CategoryDto> Categories);
