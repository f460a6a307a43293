/*
 * Immutable record of newsletter send, open and click counts for an admin overview.
 */
namespace GarreLor.Shared.DTOs;

public sealed record NewsletterAdminOverviewDto(
    int TotalSends,
    int UniqueOpens,
    int TotalClicks,
    int UniqueClickedSends,
    int DailySends,
    int WeeklySends);
