namespace GarreLor.Shared.DTOs.RevenueShare;

// Monthly statement for one author and one calendar month.
public sealed record MonthlyStatementDto(
    int AuthorId,
    int Year,
    int Month,
    long ClosingBalancePreviousMonthCents,
    long EarningsThisMonthLockedCents,
    long EarningsThisMonthEstimatedCents,
    long AdjustmentsThisMonthCents,
    long ClawbacksThisMonthCents,
    long PayoutDispatchedCents,
    long ClosingBalanceThisMonthCents,
    IReadOnlyList<MonthlyStatementLineDto> Lines,
    bool IsAmended = false,
    int AmendmentVersion = 1);
