/*
 * Immutable record carrying one collection's titles, slug, cover image links, intro texts and its
 * list of stories.
 */
namespace GarreLor.Shared.DTOs;

public record CollectionDetailDto(
    int Id,
    string Title,
    string? TitleDe,
    string Slug,
    string? CoverImageUrl,
    string? CoverImageDisplayUrl,
    string? Intro,
    string? IntroDe,
    IReadOnlyList<StoryDto> Stories);
