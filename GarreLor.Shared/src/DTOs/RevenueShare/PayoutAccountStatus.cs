namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Where an author's payout (Stripe Connect) account stands.
/// </summary>
public enum PayoutAccountStatus
{
    NotStarted,
    PendingReview,
    Active,
    ActionRequired,
    Revoked,
}
