/*
 * Pairs a store purchase outcome with its optional result, built through three factory methods.
 */
#nullable enable
namespace GarreLor.App.Shared.Services.Iap;

public sealed record IapPurchaseAttempt(
    IapPurchaseOutcome Outcome,
    IapPurchaseResult? Result)
{
    public static IapPurchaseAttempt Purchased(IapPurchaseResult result) =>
        new(IapPurchaseOutcome.Purchased, result);

    /// <summary>
    /// Result is null here, as for Unavailable; only Purchased carries one.
    /// </summary>
    public static IapPurchaseAttempt Cancelled() =>
        new(IapPurchaseOutcome.Cancelled, null);

    public static IapPurchaseAttempt Unavailable() =>
        new(IapPurchaseOutcome.Unavailable, null);
}
