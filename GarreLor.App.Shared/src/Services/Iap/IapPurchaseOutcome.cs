/*
 * Result of a purchase attempt: purchased, cancelled or unavailable.
 */
namespace GarreLor.App.Shared.Services.Iap;

public enum IapPurchaseOutcome
{
    Purchased,
    Cancelled,
    Unavailable,
}
