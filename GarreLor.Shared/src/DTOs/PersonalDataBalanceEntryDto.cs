namespace GarreLor.Shared.DTOs;

/// <summary>
/// One ledger entry in a <see cref="PersonalDataIncomeReport"/> — the payout
/// basis plus its source/audit trail. <see cref="Type"/> carries the entry
/// type as a string.
/// </summary>
public sealed record PersonalDataBalanceEntryDto(
    Guid Id,
    DateTime OccurredAtUtc,
    DateTime? LockedAtUtc,
    string Type,
    long AmountEurCents,
    string Reason,
    Guid? ReversesEntryId,
    Guid? SourceImpressionBatchId,
    Guid? SourcePremiumPeriodId);
