using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Multi-tier age gate read model — a project denormalization of the
/// story's per-asset <c>zone</c> levels (M033). <see cref="MinAge"/> is the *resolved* gate
/// age: the STORY's <c>MIN_AGE</c> override if set, otherwise the highest
/// <c>AGE_ZONE_LEVEL.MIN_AGE</c> across its non-orphaned, non-SOP asset
/// slots. 0 = content some audiences find too sexual to read outside a
/// private context — the ONLY class that ever gates (general visibility
/// never implies free read).
///
/// <see cref="ViewerMaxMinAge"/> is the signed-in viewer's CANONICAL
/// <c>AGE_ZONE_LEVEL.MIN_AGE</c> — the same denormalized value the proof
/// model writes via the signup minor-flag override (SSOT — NEVER a literal,
/// NEVER a reconstructed ladder). The server returns the DB's literal
/// value; the FE compares it to the gate's <see cref="MinAge"/> (which is
/// one of the DB's literal values too — derived from existing rows). Both
/// sides are literally the same value, so the unlock is "viewer's level
/// unlocks the story's required level" by construction. Anonymous viewers
/// pass 0 (0 &lt;= MinAge for every class — so minors and anonymous alike gate
/// correctly via plain comparison, no special cases).
///
/// <see cref="ViewerAgeProven"/> is kept on the DTO for telemetry +
/// the dual-source-of-truth check (the proof flag and the MIN_AGE value
/// must agree — a true proof implies ViewerMaxMinAge=0; the DB's
/// "transient SELF-row MIN_AGE" trigger keeps them in lockstep).
/// </summary>
public sealed record StoryAgeGateDto(
    [property: JsonPropertyName("minAge")]          int MinAge,
    [property: JsonPropertyName("viewerMaxMinAge")] int ViewerMaxMinAge,
    [property: JsonPropertyName("viewerAgeProven")] bool ViewerAgeProven);
