/*
 * Record wrapping one integer threshold; the type itself sets no range limit on it.
 */
namespace GarreLor.Shared.DTOs;

public record UpdateReportThresholdDto(int Threshold);
