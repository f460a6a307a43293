namespace GarreLor.Shared.DTOs;

/// <summary>
/// One accepted PVC sample with its duration and creation time.
/// </summary>
public record PvcSampleDto(int Id, double DurationSeconds, DateTime CreatedAtUtc);

/// <summary>
/// Progress-ladder state for the voice's PVC, computed across the sidecar-
/// authoritative durations of its accepted files.
/// Thresholds and the
/// duration source are the locked PVC contract
/// — never restate
/// them here.
/// </summary>
public record PvcDraftDto(
    int VoiceId,
    double TotalSeconds,
    double MinSeconds,
    double RecommendedSeconds,
    IReadOnlyList<PvcSampleDto> Samples);

/// <summary>
/// Result of an add-sample call: <see cref="Accepted"/>=false with the reason
/// codes when the runtime validator rejects a clip that satisfies the minimum-
/// floor heuristic. On accept, <see cref="Draft"/> is the recomputed ladder.
/// </summary>
public record PvcAddSampleResultDto(
    bool Accepted,
    IReadOnlyList<string> Reasons,
    PvcDraftDto? Draft);
