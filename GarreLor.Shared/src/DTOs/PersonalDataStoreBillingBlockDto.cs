using System;

namespace GarreLor.Shared.DTOs
{
    /// <summary>Subscription processor snapshot for SAR (PCI-conservative — no PAN/CVV).</summary>
    public sealed record PersonalDataStoreBillingBlockDto(
        string Provider,
        string StoreTransactionId,
        string StoreProductId,
        bool AutoRenewing,
        DateTime? LastStoreUpdateUtc,
        string SubscriptionPlanId,
        DateTime? SubscriptionExpiresAt,
        string ProcessorNotice);
}
