/*
 * Classifies whether a requested store SKU can be sold and returns a flag plus a fixed reason
 * code. Assess checks, in order, a blank SKU, the unavailable list, missing product data and
 * absence from the available list, stopping at the first match; Contains does exact ordinal
 * matching.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.App.Shared.Services.Iap;

public sealed record IapProductAvailabilityResult(
    bool IsAvailable,
    string Reason)
{
    public const string Available = "available";
    public const string UnavailableAtStore = "sku_unavailable_at_store";
    public const string MissingFromResponse = "sku_missing_from_response";
    public const string NoProductData = "no_product_data";
    public const string ProductDataRequestFailed = "productdata_request_failed";
}

/// <summary>
/// Pure classifier for the store's product-status data.
/// </summary>
public static class IapProductAvailability
{
    public static IapProductAvailabilityResult Assess(
        string? requestedSku,
        IReadOnlyCollection<string>? availableSkus,
        IReadOnlyCollection<string>? unavailableSkus = null)
    {
        // A blank or null SKU reports MissingFromResponse, the same code as an SKU absent from the
        // list.
        if (string.IsNullOrWhiteSpace(requestedSku))
        {
            return new IapProductAvailabilityResult(
                false,
                IapProductAvailabilityResult.MissingFromResponse);
        }

        // The unavailable list wins: an SKU listed in both collections is reported as
        // UnavailableAtStore.
        if (unavailableSkus is not null && Contains(unavailableSkus, requestedSku))
        {
            return new IapProductAvailabilityResult(
                false,
                IapProductAvailabilityResult.UnavailableAtStore);
        }

        // Runs after the unavailable check, so an unavailable SKU still gets its own reason when
        // the available list is null.
        if (availableSkus is null)
        {
            return new IapProductAvailabilityResult(
                false,
                IapProductAvailabilityResult.NoProductData);
        }

        if (!Contains(availableSkus, requestedSku))
        {
            return new IapProductAvailabilityResult(
                false,
                IapProductAvailabilityResult.MissingFromResponse);
        }

        return new IapProductAvailabilityResult(
            true,
            IapProductAvailabilityResult.Available);
    }

    /// <summary>
    /// A case-sensitive linear scan, so "abc" does not match "ABC".
    /// </summary>
    private static bool Contains(IReadOnlyCollection<string> skus, string sku)
    {
        foreach (string candidate in skus)
        {
            if (string.Equals(candidate, sku, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }
}
