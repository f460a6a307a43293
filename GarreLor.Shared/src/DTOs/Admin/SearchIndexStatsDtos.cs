namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// Contracts for the paced job-pipeline endpoints POST /maintenance/index
/// and GET /maintenance/index/status. Deliberately SEPARATE from the legacy
/// SearchIndexStatsDto/SearchIndexJobDto in SearchProviderDtos.cs: the old
/// endpoint types have zero remaining referrers (client wrapper, the
/// disabled Admin page code) and are slated for cleanup,
/// so reusing or mutating them creates identical churn in the same risk
/// window. These need richer refusal/progress detail (409 carries the
/// already-running operation; 503 carries frozen-hash) and a per-operation
/// model, so they get their own types rather than bolting optional fields
/// onto the old ones.
/// </summary>
public sealed record SearchIndexKindStatsDto(
    string Kind,
    int IndexCount,
    int SourceCount);

// Kind values: "story" | "category" | "media" (enum form in Domain; the wire
// form is the enum name).

/// <summary>
/// Whole-index aggregate. ByKind drives the per-index
/// badges in the Suchkonzept mission; ActiveOperation drives the page-wide
/// maintenance banner snapshot.
/// </summary>
public sealed record SearchIndexStatsDto(
    bool Configured,
    int TotalIndexCount,
    int TotalSourceCount,
    IReadOnlyList<SearchIndexKindStatsDto> ByKind)
{
    public SearchIndexOperationDto? ActiveOperation { get; init; }
}

/// <summary>
/// One maintenance operation's durable state — the status endpoint's
/// response item. Refused/RefusalReason only mean "refused preflight"
/// (nothing ran, State=Failed); a refused local freeze still runs and
/// reports through Error like any staleness drift.
/// </summary>
public sealed record SearchIndexOperationDto(
    int Id,
    string Kind,
    string State,
    string Replica,
    DateTime StartedAtUtc,
    DateTime LastHeartbeatUtc,
    DateTime? FinishedAtUtc,
    int? Indexed,
    int? OrphansRemoved,
    bool Refused,
    string? RefusalReason,
    string? Error)
{
    /// <summary>True once the run reached a terminal state (no poll needed
    /// anymore). Mirrors ReflectParseIncidentRecordDto.IsResolved's shape.</summary>
    public bool IsTerminal => State != "Running";
}
