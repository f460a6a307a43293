namespace GarreLor.Shared.DTOs.Audit;

/// <summary>One row of the audit ledger, projected for the report. Metadata is the raw JSON string; the snapshots are already-resolved names so the report renders with zero joins.</summary>
public sealed record AuditEventDto(
    long Id, DateTime OccurredAtUtc, string Category, string EventType,
    string? ActorUserId, string? ActorDisplayName, string? ActorRole,
    string? SubjectType, string? SubjectId, string? SubjectDisplayName,
    int? TargetAuthorId, string? Metadata, bool IsE2eTest);

/// <summary>
/// NextCursor is null on the last page; otherwise pass it back to fetch the following rows.
/// </summary>
public sealed record AuditLogPageDto(IReadOnlyList<AuditEventDto> Rows, long? NextCursor);
