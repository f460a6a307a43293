/*
 * Immutable record tying an author's euro-cent amount and batch date to an idempotency key.
 */
namespace GarreLor.Shared.Messaging;

public sealed record PayoutDispatchMessage(int AuthorId, long AmountEurCents, DateOnly BatchDate, string IdempotencyKey);
