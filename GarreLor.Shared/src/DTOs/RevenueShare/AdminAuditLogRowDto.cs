/*
 * Immutable positional record holding one audit log row as plain values.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Subject author and story, reason, evidence and supersedes fields are nullable.
/// </summary>
public sealed record AdminAuditLogRowDto(
    Guid Id,
    string Type,
    DateTime OccurredAtUtc,
    string ActorId,
    int? SubjectAuthorId,
    string? SubjectAuthorName,
    string? SubjectAuthorSlug,
    int? SubjectStoryId,
    string? Reason,
    string? EvidenceLinks,
    Guid? SupersedesId);
