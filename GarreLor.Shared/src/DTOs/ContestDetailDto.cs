namespace GarreLor.Shared.DTOs;

/// <summary>
/// Public detail view of a contest year.
/// Combines marketing copy (title, body) with dates, winner-determination config,
/// per-year images, a sample flag, and jury members.
/// </summary>
public sealed record ContestDetailDto(
    int Id,
    int Year,
    string Slug,
    string Title,
    string Subtitle,
    string BodyHtml,
    DateTime StartsAt,
    DateTime EndsAt,
    DateTime? JudgingEndsAt,
    string? TagSlug,
    WinningCriterionCode WinningCriterion,
    string? HeroImageUrl,
    string? OgImageUrl,
    string? ThumbnailImageUrl,
    bool IsSample,
    ContestStatusCode Status,
    IReadOnlyList<ContestJuryMemberDto> Jury);

/// <summary>
/// Lightweight row for the admin contest list. Only the fields the table displays —
/// no HTML body, no jury members, no images.
/// </summary>
public sealed record ContestAdminListItemDto(
    int Id,
    int Year,
    string Slug,
    string TitleEn,
    string TitleDe,
    DateTime StartsAt,
    DateTime EndsAt,
    string? TagSlug,
    WinningCriterionCode WinningCriterion,
    bool IsPublished,
    bool IsSample,
    ContestStatusCode Status,
    int JuryCount,
    DateTime UpdatedAt);
