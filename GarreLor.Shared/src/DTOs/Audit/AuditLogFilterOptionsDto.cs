namespace GarreLor.Shared.DTOs.Audit;

/// <summary>
/// Category + event-type values for the admin audit log filter dropdowns.
/// </summary>
public sealed record AuditLogFilterOptionsDto(
    IReadOnlyList<string> Categories,
    IReadOnlyList<string> EventTypes);
