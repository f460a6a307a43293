/*
 * Carries one payout batch: its euro-cent amount, transfer status, failure reason and the batch it
 * retries.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record PayoutBatchDto(
    Guid Id,
    DateOnly BatchDate,
    long AmountEurCents,
    string? StripeTransferId,
    string Status,
    string? FailureReason,
    Guid? RetryOfBatchId);
