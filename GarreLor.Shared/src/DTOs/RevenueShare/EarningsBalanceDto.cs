namespace GarreLor.Shared.DTOs.RevenueShare;

// Total, locked and estimated balance for one author. In EUR cents.
public sealed record EarningsBalanceDto(
    int AuthorId,
    long TotalBalanceCents,
    long LockedBalanceCents,
    long EstimatedBalanceCents,
    DateTime? LastActivityAtUtc);
