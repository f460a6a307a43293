/*
 * Describes one credit ledger movement, its amount and the balance after it.
 */
using System;

namespace GarreLor.Shared.DTOs.Credits;

public sealed record CreditLedgerEntryDto(
    Guid Id,
    DateTime OccurredAtUtc,
    string Type,
    long AmountCredits,
    string? Reason,
    long BalanceAfter
);
