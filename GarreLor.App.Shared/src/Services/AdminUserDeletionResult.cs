/*
 * Carries a user-deletion success flag, optional schedule details and an error code that defaults
 * to null.
 */
using GarreLor.Shared.DTOs.Admin;

namespace GarreLor.App.Shared.Services;

public sealed record AdminUserDeletionResult(
    bool Success,
    AdminUserDeletionScheduledDto? Scheduled,
    string? ErrorCode = null);
