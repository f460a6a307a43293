/*
 * Immutable admin view of one author's revenue-share state, holding locked and estimated balances
 * in cents, entry counts, and lists of ledger entries, payouts and audit logs.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record AdminAuthorDrillDownDto(
    int AuthorId,
    string AuthorName,
    string AuthorSlug,
    long LockedBalanceCents,
    long EstimatedBalanceCents,
    int LedgerEntryCount,
    int PayoutCount,
    int AuditLogCount,
    IReadOnlyList<AdminAuthorLedgerEntryDto> LedgerEntries,
    IReadOnlyList<AdminPayoutBatchRowDto> Payouts,
    IReadOnlyList<AdminAuditLogRowDto> AuditLogs,
    DateTime? DeletionRequestedAt);
