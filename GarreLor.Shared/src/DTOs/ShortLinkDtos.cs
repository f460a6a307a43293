using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Operator view of a short link — code, destination, expiry state, and audit fields.
/// <para>
/// <list type="bullet">
///   <item><c>Id</c> — row key of the link.</item>
///   <item><c>ExpiresAt</c> — <c>null</c> = no expiry set.</item>
///   <item><c>CreatedBy</c> — the operator who created the link.</item>
/// </list>
/// </para>
/// </summary>
public sealed record ShortLinkDetailDto(
    int Id,
    string Code,
    string DestinationUrl,
    string? Label,
    bool IsActive,
    DateTime? ExpiresAt,
    string CreatedBy,
    DateTime CreatedAt);

/// <summary>
/// Request to create a new short link.
/// </summary>
public sealed record ShortLinkCreateRequestDto(
    string Code,
    string DestinationUrl,
    string? Label,
    DateTime? ExpiresAt = null);

/// <summary>
/// Request to update the mutable fields of an existing short link.
/// <c>Code</c> is not part of the update.
/// </summary>
public sealed record ShortLinkUpdateRequestDto(
    string DestinationUrl,
    string? Label,
    bool IsActive,
    DateTime? ExpiresAt = null);

/// <summary>
/// One day in <see cref="ShortLinkClickStatsDto.DailySeries"/> — date anchor and click count.
/// </summary>
public sealed record ShortLinkClickPointDto(
    DateTime Day,
    int Clicks);

/// <summary>
/// Click statistics for a short link — totals, daily series, referrers and devices.
/// </summary>
public sealed record ShortLinkClickStatsDto(
    int TotalClicks,
    int UniqueClicks,
    IReadOnlyList<ShortLinkClickPointDto> DailySeries,
    IReadOnlyList<AnalyticsTrafficSourceSliceDto> Referrers,
    IReadOnlyList<AnalyticsPlatformSliceDto> Devices);

/// <summary>
/// Result of a slug-availability check. <see cref="ValidationError"/> carries the reason
/// when the slug is not usable, otherwise <c>null</c>.
/// </summary>
public record SlugAvailabilityDto(
    bool IsAvailable,
    string? ValidationError);
