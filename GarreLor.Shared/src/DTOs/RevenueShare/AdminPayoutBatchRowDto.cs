/*
 * Immutable payout batch row with author, date, euro-cent amount, status, and optional Stripe
 * transfer id, failure reason and retried batch.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record AdminPayoutBatchRowDto(
    Guid Id,
    int AuthorId,
    string AuthorName,
    string AuthorSlug,
    DateOnly BatchDate,
    long AmountEurCents,
    string? StripeTransferId,
    string Status,
    string? FailureReason,
    Guid? RetryOfBatchId);
