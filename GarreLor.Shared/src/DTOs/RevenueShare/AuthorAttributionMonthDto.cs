namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Public per-month attribution totals for an author.
/// </summary>
public sealed record AuthorAttributionMonthDto(
    int Year,
    int Month,
    int MinutesCredited,
    int StoriesCompleted,
    int? OverCeilingEvents,
    long? OverCeilingDurationMs,
    int? SelfReadMinutes,
    int? SelfReadCompletions);
