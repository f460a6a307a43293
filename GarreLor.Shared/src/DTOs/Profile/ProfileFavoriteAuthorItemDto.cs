/*
 * Describes one favorite author by id, name, slug, optional avatar URL and a pseudonym flag.
 */
namespace GarreLor.Shared.DTOs.Profile;

public sealed record ProfileFavoriteAuthorItemDto(
    int Id,
    string Name,
    string Slug,
    string? AvatarUrl,
    bool IsPseudonym);
