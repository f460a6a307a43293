/*
 * Immutable record for one FAQ entry, linked to its category through FaqCategoryId.
 */
namespace GarreLor.Shared.DTOs.Support;

public record FaqDto(
    int Id,
    int FaqCategoryId,
    string Question,
    string AnswerHtml,
    int DisplayOrder
);
