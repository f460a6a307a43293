using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Admin-side speaker projection. Carries the user id linked to the speaker
/// (null while a seeded speaker has not been claimed) together with the
/// invitation state.
/// </summary>
public record AdminSpeakerDto(
    int Id,
    string Slug,
    string DisplayName,
    string? UserId,
    string? PhotoUrl,
    string? HeadlineEn,
    string? HeadlineDe,
    string? BioEn,
    string? BioDe,
    IReadOnlyList<string> Languages,
    IReadOnlyList<string> Specialties,
    long IndicativeRateCents,
    SpeakerRateModel RateModel,
    SpeakerStatus Status,
    bool IsSeeded,
    bool IsInvited,
    DateTimeOffset? InvitedAtUtc = null,
    DateTimeOffset? AcceptedAtUtc = null);

/// <summary>
/// Creation payload for a speaker. It carries no user id, photo, status or invitation fields, so
/// those are set elsewhere. The rate is held in whole cents as a long, which avoids fractional
/// amounts.
/// </summary>
public record CreateSpeakerDto(
    string DisplayName,
    string Slug,
    string? HeadlineEn,
    string? HeadlineDe,
    string? BioEn,
    string? BioDe,
    IReadOnlyList<string> Languages,
    IReadOnlyList<string> Specialties,
    long IndicativeRateCents,
    SpeakerRateModel RateModel);
