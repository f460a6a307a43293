/*
 * Declares two immutable records, a contest summary and a kind-plus-URL social link, which carry
 * data only and compute nothing.
 */
namespace GarreLor.Shared.DTOs;

public sealed record JurySocialLinkDto(string Kind, string Url);

public sealed record ContestSummaryDto(
    int Id,
    int Year,
    string Slug,
    string Title,
    string Subtitle,
    DateTime StartsAt,
    DateTime EndsAt,
    string TagSlug,
    WinningCriterionCode WinningCriterion,
    string? ThumbnailImageUrl,
    string? OgImageUrl,
    bool IsSample,
    ContestStatusCode Status);
