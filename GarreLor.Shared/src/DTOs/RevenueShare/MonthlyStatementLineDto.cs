namespace GarreLor.Shared.DTOs.RevenueShare;

// One entry within a statement (positive or negative). Amount in EUR cents.
public sealed record MonthlyStatementLineDto(
    Guid EntryId,
    string Type,
    string Reason,
    long AmountEurCents,
    DateTime OccurredAtUtc,
    DateTime? LockedAtUtc,
    Guid? ReversesEntryId,
    Guid? SourceImpressionBatchId,
    Guid? SourcePremiumPeriodId);
