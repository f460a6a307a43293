namespace GarreLor.Domain.Entities.Finance;

/// <summary>
/// Revenue source — where money came from.
/// </summary>
public enum RevenueSource
{
    /// <summary>Stripe charge.</summary>
    Stripe = 0,

    /// <summary>Apple in-app purchase.</summary>
    AppleIap = 1,

    /// <summary>Google Play in-app purchase.</summary>
    GoogleIap = 2,

    /// <summary>Amazon Appstore in-app purchase.</summary>
    AmazonIap = 3,

    /// <summary>Ad-network revenue.</summary>
    Ads = 4,

    /// <summary>Voice marketplace revenue.</summary>
    VoiceMarketplace = 5,

    /// <summary>Admin-injected revenue (refunds, adjustments, one-off grants).</summary>
    Manual = 6,

    /// <summary>Premium subscription revenue.</summary>
    PremiumSubscription = 7,
}
