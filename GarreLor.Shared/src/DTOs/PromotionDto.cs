/*
 * Immutable positional record with value equality, holding a promotion's id, title, subtitle,
 * description and image URL.
 */
namespace GarreLor.Shared.DTOs;

public record PromotionDto(int Id, string Title, string Subtitle, string Description, string ImageUrl);
