namespace GarreLor.Shared.DTOs.Audit;

/// <summary>
/// Filters for the admin audit log viewer.
/// </summary>
/// <param name="Category">Event category to filter by.</param>
/// <param name="EventType">Event type to filter by.</param>
/// <param name="Actor">Actor to filter by.</param>
/// <param name="SubjectType">Subject entity kind to filter by (e.g. <c>Book</c>, <c>Chapter</c>).</param>
/// <param name="SubjectId">The specific subject id to filter by.</param>
/// <param name="TargetAuthorId">Author the event targets.</param>
/// <param name="FromUtc">Lower bound on the event time.</param>
/// <param name="ToUtc">Upper bound on the event time.</param>
/// <param name="Role">System-actor role to filter by, e.g. <c>worker</c>.</param>
/// <param name="E2e">End-to-end test filter; defaults to <c>all</c>.</param>
/// <param name="BeforeId">Keyset cursor for the next page.</param>
/// <param name="Take">Page size.</param>
public sealed record AuditLogQueryDto(
    string? Category = null,
    string? EventType = null,
    string? Actor = null,
    string? SubjectType = null,
    string? SubjectId = null,
    int? TargetAuthorId = null,
    DateTime? FromUtc = null,
    DateTime? ToUtc = null,
    string? Role = null,
    string E2e = "all",
    long? BeforeId = null,
    int Take = 50);
