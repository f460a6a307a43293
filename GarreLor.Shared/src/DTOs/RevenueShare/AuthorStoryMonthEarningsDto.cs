namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Per-(story, year, month) earnings breakdown. Used by the
/// monthly CSV export so authors can produce tax-reporting-ready
/// line items per calendar month in addition to the per-story total.
///
/// Properties:
/// Year — four-digit UTC year (e.g. 2026).
/// Month — 1..12, UTC month.
///
/// EstimatedAdNetEurCents — sum of AdImpression.EstimatedAdNetEurCents for
/// impressions whose OccurredAtUtc falls in this (year, month).
/// </summary>
public sealed record AuthorStoryMonthEarningsDto(
    int Year,
    int Month,
    long EstimatedAdNetEurCents);
