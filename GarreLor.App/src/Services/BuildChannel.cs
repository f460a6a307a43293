namespace GarreLor.App.Services;

// The build's distribution channel, hard-coded to GooglePlay. The per-channel helpers take a
// channel name so the rules for other channels can still be evaluated.
public static class BuildChannel
{
    public const string Name = "GooglePlay";
    // Android applicationId of the Play release.
    public const string AndroidPackageId = "io.briverex.garrelor";

    public static bool IsGooglePlay { get => true; }
    // Always the exact inverse of IsGooglePlay.
    public static bool IsOffPlay { get => !IsGooglePlay; }

    public static bool SupportsGooglePlayBilling { get => SupportsGooglePlayBillingFor(Name); }
    public static bool SupportsGooglePlayBillingFor(string channel) => channel == Name;

    // External checkout is never allowed for GooglePlay, Amazon or Samsung.
    public static bool AllowsExternalCheckout { get => AllowsExternalCheckoutFor(Name); }
    /// <summary>
    /// Name is "GooglePlay", so this property is always false for the current build.
    /// </summary>
    public static bool AllowsExternalCheckoutFor(string channel) =>
        channel != "Amazon" && channel != "Samsung" && channel != Name;

    public static bool SupportsAmazonIapFor(string channel) => channel == "Amazon";
    public static bool SupportsAmazonIap { get => SupportsAmazonIapFor(Name); }

    public static bool SupportsSamsungIapFor(string channel) => channel == "Samsung";
    public static bool SamsungIapSdkLinked { get => false; }
    /// <summary>
    /// The SDK flag is false, so this is false even for a Samsung channel.
    /// </summary>
    public static bool SupportsSamsungIap { get => SupportsSamsungIapFor(Name) && SamsungIapSdkLinked; }

    /// <summary>
    /// GooglePlay is allowed here, but AllowsExternalCheckoutFor rejects it. The two rules are kept
    /// apart on purpose.
    /// </summary>
    public static bool AllowsMarketplacePaymentFor(string channel) =>
        channel != "Amazon" && channel != "Samsung";
    public static bool AllowsMarketplacePayment { get => AllowsMarketplacePaymentFor(Name); }

    public static bool AllowsHouseAdLinkOut { get => AllowsHouseAdLinkOutFor(Name); }
    public static bool AllowsHouseAdLinkOutFor(string channel) =>
        channel != "Amazon" && channel != "Samsung";

    // The per-channel app-store URL. GooglePlay uses the Play market scheme + package.
    public static string? StoreListingUrlFor(string channel) =>
        channel switch
        {
            "GooglePlay" => $"market://details?id={AndroidPackageId}",
            "Amazon" => $"amzn://apps/android?p={AndroidPackageId}",
            _ => null,
        };
    public static string? StoreListingUrl { get => StoreListingUrlFor(Name); }
    /// <summary>
    /// Only channels with a store URL can open a listing. Channels other than GooglePlay and Amazon
    /// give null and so false.
    /// </summary>
    public static bool CanOpenStoreListingFor(string channel) => StoreListingUrlFor(channel) is not null;
    public static bool CanOpenStoreListing { get => CanOpenStoreListingFor(Name); }

    // Play in-app review is only available on the GooglePlay channel.
    public static bool SupportsPlayInAppReviewFor(string channel) => channel == Name;
    public static bool SupportsPlayInAppReview { get => SupportsPlayInAppReviewFor(Name); }

    /// <summary>
    /// Amazon is not in this list, so Amazon builds report no Google Mobile Services.
    /// </summary>
    public static bool SupportsGoogleMobileServicesFor(string channel) =>
        channel is Name or "Samsung" or "Uptodown";
    public static bool SupportsGoogleMobileServices { get => SupportsGoogleMobileServicesFor(Name); }

    /// <summary>
    /// This is fixed to "Windows" and does not depend on Name, which stays "GooglePlay".
    /// </summary>
    public static string DistributionIdentity { get => "Windows"; }
}
