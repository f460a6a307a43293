/*
 * Immutable records carry contest data: an admin view with English and German text, schedule
 * times, image blob names and flags, plus a jury member entry with social links.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Record equality compares Jury by list reference, not by its contents.
/// </summary>
public sealed record ContestAdminDto(
    int Id,
    int Year,
    string Slug,
    string TitleEn,
    string TitleDe,
    string SubtitleEn,
    string SubtitleDe,
    string BodyMarkdownEn,
    string BodyMarkdownDe,
    DateTime StartsAt,
    DateTime EndsAt,
    DateTime? JudgingEndsAt,
    string TagSlug,
    WinningCriterionCode WinningCriterion,
    string HeroImageBlobName,
    string OgImageBlobName,
    string ThumbnailImageBlobName,
    bool IsPublished,
    bool IsSample,
    IReadOnlyList<ContestJuryMemberAdminDto> Jury,
    DateTime CreatedAt,
    DateTime UpdatedAt
);

/// <summary>
/// SocialLinks likewise compares by reference.
/// </summary>
public sealed record ContestJuryMemberDto(
    int Id,
    int DisplayOrder,
    string Name,
    string Bio,
    string PhotoUrl,
    IReadOnlyList<JurySocialLinkDto> SocialLinks
);
