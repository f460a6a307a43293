/*
 * Pairs a store product id with its store-formatted price text.
 */
namespace GarreLor.App.Shared.Services.Iap;

public sealed record IapProductInfo(string ProductId, string FormattedPrice);
