/*
 * Immutable record that pairs an FAQ category's fields with its list of FAQs.
 */
namespace GarreLor.Shared.DTOs.Support;

public record FaqCategoryDto(
    int Id,
    string Slug,
    string Name,
    string? Description,
    string? IconName,
    int DisplayOrder,
    IReadOnlyList<FaqDto> Faqs
);
