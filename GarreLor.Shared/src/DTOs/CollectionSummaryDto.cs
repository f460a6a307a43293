/*
 * Collection record like the detail one, but with a count of visible stories instead of the
 * stories.
 */
namespace GarreLor.Shared.DTOs;

public record CollectionSummaryDto(
    int Id,
    string Title,
    string? TitleDe,
    string Slug,
    string? CoverImageUrl,
    string? CoverImageDisplayUrl,
    int VisibleStoryCount);
