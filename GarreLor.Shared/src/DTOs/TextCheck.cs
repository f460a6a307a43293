/*
 * Immutable records for sending text with its language and returning found issues.
 */
namespace GarreLor.Shared.DTOs;

public sealed record TextCheckRequestDto(string Text, string Language);

/// <summary>
/// Unavailable is false unless a caller passes true.
/// </summary>
public sealed record TextCheckResultDto(
    IReadOnlyList<TextCheckIssueDto> Issues,
    bool Unavailable = false);
