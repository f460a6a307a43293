namespace GarreLor.Shared.DTOs;

/// <summary>
/// Outcome of a birthday-greeting run: how many subscribers were considered and how each was
/// bucketed.
/// </summary>
public sealed record BirthdayRunSummaryDto(
    int Considered,
    int Sent,
    int SkippedNotLocalNine,
    int SkippedNotBirthday,
    int SkippedOptedOut,
    int SkippedSuppressed,
    int Errors);
