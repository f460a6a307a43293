/*
 * Immutable record pairing an action string with notes that may be null.
 */
namespace GarreLor.Shared.DTOs;

public record AdminReportDecisionDto(string Action, string? Notes);
