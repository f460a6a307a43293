namespace GarreLor.Shared.DTOs;

/// <summary>
/// Outcome of a chronicle-newsletter run: how many subscribers were considered and how each was
/// bucketed.
/// </summary>
public sealed record NewsletterRunSummaryDto(
    int Considered,
    int Sent,
    int SkippedAlreadySent,
    int SkippedNoStory,
    int SkippedSendFailed,
    int Errors);
