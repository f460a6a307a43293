/*
 * Immutable records that bundle one person's stored data for transfer: support tickets with their
 * nested messages, test challenge attempts, and moderation records.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// Each ticket carries its messages inline, so one record holds a whole conversation.
/// </summary>
public sealed record PersonalDataSupportTicketDto(
    int Id,
    string Reference,
    string Topic,
    string Subject,
    string Status,
    string Priority,
    DateTime CreatedAt,
    DateTime LastActivityAt,
    IReadOnlyList<PersonalDataSupportTicketMessageDto> Messages);

public sealed record PersonalDataSupportTicketMessageDto(
    int Id,
    bool IsStaffReply,
    bool IsInternalNote,
    string BodyMarkdown,
    DateTime CreatedAt);

public sealed record PersonalDataTestChallengeAttemptDto(
    int ChallengeId,
    string AppVersion,
    string Platforms,
    string FeedbackText,
    string Name,
    string Email,
    string SourcePlatform,
    string UserAgent,
    string OperatingSystem,
    string Ip,
    DateTime CreatedAt);

/// <summary>
/// Splits moderation data by direction: reports the person filed, and admin actions taken against
/// them.
/// </summary>
public sealed record PersonalDataModerationBlockDto(
    IReadOnlyList<PersonalDataReportDto> ReportsYouFiled,
    IReadOnlyList<PersonalDataBlockEventDto> AdminActionsAgainstYou);
