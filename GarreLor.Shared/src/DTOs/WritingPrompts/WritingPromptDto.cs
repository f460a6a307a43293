/*
 * Immutable positional record carrying a writing prompt's display fields, category, and optional
 * publish and expiry timestamps.
 */
namespace GarreLor.Shared.DTOs.WritingPrompts;

public record WritingPromptDto(
    int Id,
    string Slug,
    string Title,
    string Blurb,
    int Angle,
    string HeroImageUrl,
    string CategorySlug,
    string CategoryName,
    DateTime? PublishedAt,
    DateTime? ExpiresAt);
