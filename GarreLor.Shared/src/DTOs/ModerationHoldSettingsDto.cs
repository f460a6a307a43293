/*
 * Records for reading and updating moderation hold flags and their account-age thresholds in days.
 */
namespace GarreLor.Shared.DTOs;

public sealed record ModerationHoldSettingsDto(
    bool HoldCommentsWithContactDetails,
    int CommentHoldNewAccountDays,
    bool HoldFirstStoriesOfNewAuthors,
    int NewAuthorAccountDays,
    DateTime UpdatedAt,
    string? UpdatedByUserId);

/// <summary>
/// Lacks UpdatedAt and UpdatedByUserId, so callers send only the four settings.
/// </summary>
public sealed record UpdateModerationHoldSettingsDto(
    bool HoldCommentsWithContactDetails,
    int CommentHoldNewAccountDays,
    bool HoldFirstStoriesOfNewAuthors,
    int NewAuthorAccountDays);
