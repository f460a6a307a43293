using System.Diagnostics.CodeAnalysis;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Revenue-side queue snapshot: open disputes, pending fraud reviews and pending ledger adjustments.
/// </summary>
[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "DTO shipped to the mobile client wire contract")]
public sealed record DashboardRevenueQueueDto(
    int OpenDisputes,
    int PendingFraudReviews,
    int PendingLedgerAdjustments);
