/*
 * Immutable record naming a premium period by Guid, its subscriber author, and its UTC close time.
 */
namespace GarreLor.Shared.Messaging;

public sealed record PremiumAttributionMessage(Guid PremiumPeriodId, int SubscriberAuthorId, DateTime PeriodCloseAtUtc);
