/*
 * Carries a narrate-instalments acceptance flag, with an optional error and result.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// Error and Result default to null when omitted.
/// </summary>
public sealed record NarrateInstalmentsOutcome(bool Accepted, string? Error = null, NarrateInstalmentsResultDto? Result = null);
