/*
 * Holds followed entries with a Total that is stored separately from the list's own count.
 */
namespace GarreLor.Shared.DTOs.Profile;

public sealed record ProfileFollowingDto(IReadOnlyList<ProfileFollowingItemDto> Items, int Total);
