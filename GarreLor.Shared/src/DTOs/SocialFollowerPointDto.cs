/*
 * Immutable record pairing a calendar day (DateOnly, no time part) with an integer follower count.
 */
namespace GarreLor.Shared.DTOs;

public sealed record SocialFollowerPointDto(DateOnly Day, int Followers);
