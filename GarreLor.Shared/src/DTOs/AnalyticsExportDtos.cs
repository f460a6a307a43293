/*
 * Two immutable positional records that hold analytics sessions and events as flat rows for
 * export.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// Only the final two parameters have defaults, so supplying the first sixteen values builds a
/// session with IsBot false and BotName null.
/// </summary>
public sealed record AnalyticsSessionExportDto(
    int Id,
    string SessionToken,
    DateTime CreatedAt,
    DateTime LastSeenAt,
    DateTime? LinkedAt,
    string? DescendedFromUserId,
    string? IpHash,
    string? IpFull,
    string? UserAgent,
    string? DeviceClass,
    string? Locale, string? FingerprintHash,
    string? CountryCode, string? Region, string? City,
    string? TrafficSource,
    bool IsBot = false,
    string? BotName = null);

/// <summary>
/// No parameter has a default; every reference to another record is nullable.
/// </summary>
public sealed record AnalyticsEventExportDto(
    long Id,
    string EventKind,
    DateTime OccurredAt,
    int? SessionId,
    bool? IsPremium,
    int? StoryId,
    int? StoryVersionId,
    int? ChapterId,
    int? CategoryId,
    int? PageNumber,
    int? DurationMs,
    int? ScrollDepthPct,
    string? Metadata,
    int? WordCount,
    int? ShortLinkId);
