namespace GarreLor.Shared.Membership;

/// <summary>
/// Premium derivation for the clients: an active or trialing Stripe subscription, or an unexpired
/// in-app purchase that carries a plan.
/// </summary>
public static class PremiumSubscription
{
    /// <summary>
    /// Premium if either source says so; Stripe wins even with no expiry date, while an in-app
    /// purchase needs a provider, a plan and an expiry strictly after nowUtc, so expiring exactly
    /// now counts as lapsed.
    /// </summary>
    public static bool IsActive(
        string? stripeSubscriptionStatus,
        string? iapProvider,
        DateTime? subscriptionExpiresAt,
        string? subscriptionPlanId,
        DateTime nowUtc)
    {
        // Status match is exact and case-sensitive; null or any other status such as "past_due" is
        // not active.
        var stripeActive =
            stripeSubscriptionStatus is "active" or "trialing";

        var iapActive =
            !string.IsNullOrEmpty(iapProvider)
            && subscriptionExpiresAt.HasValue
            && subscriptionExpiresAt.Value > nowUtc
            && !string.IsNullOrEmpty(subscriptionPlanId);

        return stripeActive || iapActive;
    }
}
