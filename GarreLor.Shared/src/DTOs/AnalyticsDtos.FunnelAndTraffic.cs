/*
 * Immutable records carrying aggregated analytics counts: a premium funnel, a weekday-by-hour
 * reading heatmap, platform and channel session slices, bot versus human traffic, and
 * human-verification totals.
 */
namespace GarreLor.Shared.DTOs;

public sealed record AnalyticsPremiumFunnelDto(int Visitors, int Engaged, int Readers, int Finishers, int Premium);

/// <summary>
/// One heatmap cell, whose Count belongs to a single Weekday and Hour pair.
/// </summary>
public sealed record AnalyticsReadingHeatmapCellDto(int Weekday, int Hour, int Count);

public sealed record AnalyticsPlatformSliceDto(string Platform, int Sessions);

public sealed record AnalyticsChannelSliceDto(string Channel, int Sessions);

public sealed record AnalyticsBotSliceDto(string BotName, int Sessions, int Visits);

/// <summary>
/// Per-bot slices alongside separate session and visit totals for bots and for humans.
/// </summary>
public sealed record AnalyticsBotTrafficDto(
    IReadOnlyList<AnalyticsBotSliceDto> Bots,
    int BotSessions,
    int BotVisits,
    int HumanSessions,
    int HumanVisits);

/// <param name="CoverageStartUtc">All-time first non-crawler event (humans and bots
/// alike, excluding crawlers and admins).</param>
public sealed record AnalyticsVerificationDto(
    int ConfirmedHumanSessions,
    int ConfirmedHumanVisits,
    int TotalNonCrawlerSessions,
    int TotalNonCrawlerVisits,
    DateTime? CoverageStartUtc);
