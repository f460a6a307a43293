/*
 * Immutable row for one author ledger entry, with a euro-cent amount, optional lock time, reason,
 * and reversal and source links.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record AdminAuthorLedgerEntryDto(
    Guid Id,
    DateTime OccurredAtUtc,
    DateTime? LockedAtUtc,
    string Type,
    long AmountEurCents,
    string? Reason,
    Guid? ReversesEntryId,
    Guid? SourcePremiumPeriodId,
    Guid? SourceImpressionBatchId);
