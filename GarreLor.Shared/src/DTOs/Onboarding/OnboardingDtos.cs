/*
 * Immutable records holding completed keys, optional per-key version numbers, and a skipped flag.
 */
namespace GarreLor.Shared.DTOs.Onboarding;

public sealed record TourProgressResponse(
    IReadOnlyList<string> CompletedKeys,
    IReadOnlyDictionary<string, int>? CompletedVersions = null);

public sealed record CompleteTourRequest(bool Skipped);
