/*
 * Sealed immutable record describing a help category, with an article count and a RequiredAudience
 * value from the domain entities.
 */
using GarreLor.Domain.Entities.Support;

namespace GarreLor.Shared.DTOs.Support;

public sealed record HelpCategoryDto(
    int Id,
    string Slug,
    string Name,
    string? Description,
    string? IconName,
    int DisplayOrder,
    int ArticleCount,
    RequiredAudience RequiredAudience
);
