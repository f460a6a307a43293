/*
 * Immutable record pairing a report's integer id with its status string.
 */
namespace GarreLor.Shared.DTOs;

public record SubmitReportResultDto(int ReportId, string Status);
