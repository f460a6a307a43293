/*
 * Summarises one reconciliation run for a network and month: platform totals and variance in
 * cents, row count and lock state.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record ReconciliationRunSummaryDto(
    Guid BatchId,
    string Network,
    int Year,
    int Month,
    long PlatformAggregateCents,
    long PlatformVarianceCents,
    int PlatformRowCount,
    bool IsLocked,
    DateTime? LockedAtUtc,
    DateTime FirstWriteAtUtc);
