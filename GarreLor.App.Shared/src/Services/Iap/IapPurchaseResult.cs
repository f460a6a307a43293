#nullable enable
namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Server-verifiable payload from a native store purchase.
/// </summary>
/// <param name="Provider">Store provider identifier.</param>
/// <param name="Receipt">Store transaction or purchase token.</param>
/// <param name="ProductId">Store product identifier.</param>
/// <param name="Kind">Subscription vs credit pack.</param>
public sealed record IapPurchaseResult(
    string Provider,
    string Receipt,
    string ProductId,
    IapProductKind Kind);
