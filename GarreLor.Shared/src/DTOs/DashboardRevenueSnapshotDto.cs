using System.Diagnostics.CodeAnalysis;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Revenue counters: payout batch counts per status and the latest batch date.
/// </summary>
[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "DTO shipped to the mobile client wire contract")]
public sealed record DashboardRevenueSnapshotDto(
    IReadOnlyList<DashboardPayoutBatchCountDto> PayoutBatchesByStatus,
    DateOnly? LatestBatchDate);

/// <summary>
/// Per-status count of payout batches.
/// </summary>
[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "DTO shipped to the mobile client wire contract")]
public sealed record DashboardPayoutBatchCountDto(string Status, int Count);
