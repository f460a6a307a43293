/*
 * Immutable record holding an integer threshold per target kind, with update time and user.
 */
namespace GarreLor.Shared.DTOs;

public record ReportThresholdDto(
    string    TargetKind,
    int       Threshold,
    DateTime  UpdatedAt,
    string?   UpdatedByUserId);
