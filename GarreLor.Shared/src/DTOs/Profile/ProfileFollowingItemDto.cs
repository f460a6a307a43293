/*
 * Describes one followed entry; its fields match the favorite-author item's shape.
 */
namespace GarreLor.Shared.DTOs.Profile;

public sealed record ProfileFollowingItemDto(
    int Id,
    string Name,
    string Slug,
    string? AvatarUrl,
    bool IsPseudonym);
