/*
 * Immutable record for one help article, carrying its category's slug and name next to the
 * category id.
 */
namespace GarreLor.Shared.DTOs.Support;

public record HelpArticleDto(
    int Id,
    int HelpCategoryId,
    string CategorySlug,
    string CategoryName,
    string Slug,
    string Title,
    string? Summary,
    string BodyHtml,
    DateTime UpdatedAt,
    bool IsFeatured
);
