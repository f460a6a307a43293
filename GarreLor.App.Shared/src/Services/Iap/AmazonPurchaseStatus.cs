/*
 * Purchase status enum with a single declared value, AlreadyPurchased.
 */
namespace GarreLor.App.Shared.Services.Iap;

public enum AmazonPurchaseStatus
{
    AlreadyPurchased,
}
