/*
 * Kind of in-app product: consumable, one-time or subscription.
 */
namespace GarreLor.App.Shared.Services.Iap;

public enum IapProductKind
{
    Consumable,
    OneTime,
    Subscription,
}
