using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Replaces a speaker's profile, rates and status in one shape; both English and German headline
/// and bio are always supplied, and the rate is held in whole cents.
/// </summary>
public record UpdateSpeakerDto(
    string DisplayName,
    string HeadlineEn,
    string HeadlineDe,
    string BioEn,
    string BioDe,
    IReadOnlyList<string> Languages,
    IReadOnlyList<string> Specialties,
    long IndicativeRateCents,
    SpeakerRateModel RateModel,
    SpeakerStatus Status);

/// <summary>Invite a speaker by e-mail; the result carries the invite link the speaker uses to claim the account.</summary>
public record InviteSpeakerDto(string Email);

/// <summary>
/// Returned after inviting; InviteUrl is the link the speaker opens to claim the account.
/// </summary>
public record SpeakerInviteResultDto(string UserId, string InviteUrl);

/// <summary>
/// Token is the one carried by the invite link.
/// </summary>
public record AcceptInviteRequestDto(string Token);
public record AcceptInviteResultDto(int SpeakerId, string Slug, string DisplayName);

/// <summary>Counts of items awaiting a platform moderation decision, rolled into the
/// staff dashboard's moderation queue.</summary>
public sealed record DashboardModerationQueueDto(int OpenReports, int TicketsAwaitingStaff, int PendingSharedVoices);
