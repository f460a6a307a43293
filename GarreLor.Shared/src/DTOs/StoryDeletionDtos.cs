namespace GarreLor.Shared.DTOs;

/// <summary>Response type for <c>GET /api/v1/admin/settings/deletion</c>.</summary>
public record StoryDeletionSettingsDto(int GracePeriodDays);

/// <summary>Request type for <c>PUT /api/v1/admin/settings/deletion</c>.</summary>
public record UpdateStoryDeletionSettingsDto(int GracePeriodDays);

/// <summary>
/// POST /stories/{id}/delete response. <c>GraceEndsUtc</c> is null when
/// the delete was immediate (MANUAL mode); otherwise it's the UTC moment
/// after which the scheduler will hard-delete.
/// </summary>
public record StoryDeleteResultDto(DateTime? GraceEndsUtc);

/// <summary>
/// POST /admin/stories/{id}/delete response. A story whose chapters/guest
/// links still reference it returns <c>Succeeded = false</c> with a
/// <c>BlockedReason</c> instead of 409ing — the admin modal branches on this.
/// </summary>
public record StoryDeleteResponseDto(
    bool Succeeded,
    DateTime? GraceEndsUtc,
    string? BlockedReason);
