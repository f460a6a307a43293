namespace GarreLor.Shared.DTOs;

/// <summary>
/// Wire shape for one persisted cover-upgrade log entry.
///
/// Not the domain entity — this DTO is what the client needs to render the log row.
/// </summary>
/// <param name="StoryId">Id of the affected story.</param>
/// <param name="StoryTitle">Denormalized title for display.</param>
/// <param name="StorySlug">Denormalized slug for the read-line / detail link.</param>
/// <param name="AttemptedAtUtc">When the run attempted to upgrade this story.</param>
/// <param name="Outcome">
/// "Upgraded" (cover replaced), "SkipNow" (another pipeline claimed the
/// story between scan and perform), "NoOp" (eligibility flipped),
/// "Failed" (render or upload threw).
/// </param>
/// <param name="BeforeCoverUrl">Cover URL before this run — null if there was no cover.</param>
/// <param name="AfterCoverUrl">Cover URL after this run — null unless Upgraded.</param>
/// <param name="TemplateId">Template that was rendered (Upgraded) or attempted (Failed). Null on NoOp/SkipNow.</param>
/// <param name="FailureReason">Non-null only when Outcome == "Failed".</param>
/// <param name="DurationMs">Per-story render-and-upload time. Zero when the story short-circuited before render.</param>
public sealed record CoverUpgradeLogEntryDto(
    int StoryId,
    string? StoryTitle,
    string? StorySlug,
    DateTime AttemptedAtUtc,
    string Outcome,
    string? BeforeCoverUrl,
    string? AfterCoverUrl,
    string? TemplateId,
    string? FailureReason,
    int DurationMs);
