namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// Admin-viewed audit event. The actor is carried as a display name and as
/// the raw <see cref="ActorUserId"/> text (no ASP.NET Identity object reference).
/// </summary>
public record AdminAuditEventDto(
    int Id,
    DateTime OccurredUtc,
    string Action,
    string ActorDisplayName,
    string ActorUserId,
    int? TargetAuthorId,
    string? TargetDisplayName,
    long? CreditAmount,
    string? ReasonCode,
    string? Note);
