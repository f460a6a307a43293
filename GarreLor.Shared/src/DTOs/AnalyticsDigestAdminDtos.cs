/*
 * Records for administering analytics digest recipients: a read model with the last send time, a
 * save request without it, and per-run send counts.
 */
namespace GarreLor.Shared.DTOs;

public sealed record AnalyticsDigestRecipientDto(
    int Id,
    string Email,
    string? DisplayName,
    string Locale,
    bool IsEnabled,
    DateTime? LastSentAtUtc);

public sealed record SaveAnalyticsDigestRecipientRequest(
    int? Id,
    string Email,
    string? DisplayName,
    string Locale,
    bool IsEnabled);

public sealed record AnalyticsDigestSendResultDto(int Sent, int Failed, int Skipped);
