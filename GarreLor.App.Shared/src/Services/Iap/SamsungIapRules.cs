namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Pure helpers for the Samsung Galaxy Store IAP plugin bridge — the Samsung
/// counterpart of <see cref="ApplePluginIapRules"/> /
/// <see cref="AndroidPluginIapRules"/>.
/// </summary>
public static class SamsungIapRules
{
    /// <summary>Canonical provider string the backend's <c>iap_purchases.Provider</c> column keys on.</summary>
    public const string Provider = "samsung";

    /// <summary>All-products query filter.</summary>
    public const string ProductTypeAll = "all";

    /// <summary>Consumable and non-subscription non-consumable purchases.</summary>
    public const string ProductTypeItem = "item";

    /// <summary>Subscription purchases.</summary>
    public const string ProductTypeSubscription = "subscription";

    /// <summary>Payment completed.</summary>
    public const int ErrorNone = 0;

    /// <summary>User closed the payment sheet.</summary>
    public const int PaymentIsCanceled = 1;

    /// <summary>SDK initialisation failed.</summary>
    public const int ErrorInitialization = -1000;

    /// <summary>
    /// The SDK requires an app update before it can proceed.
    /// </summary>
    public const int ErrorNeedAppUpgrade = -1001;

    /// <summary>General failure.</summary>
    public const int ErrorCommon = -1002;

    /// <summary>The item is already held.</summary>
    public const int ErrorAlreadyPurchased = -1003;

    /// <summary>SDK busy with another request.</summary>
    public const int ErrorWhileRunning = -1004;

    /// <summary>The item id does not resolve in the configured item group.</summary>
    public const int ErrorProductDoesNotExist = -1005;

    /// <summary>
    /// The SDK asks the user to confirm in the store inbox.
    /// </summary>
    public const int ErrorConfirmInbox = -1006;

    /// <summary>The configured item group id does not exist.</summary>
    public const int ErrorItemGroupDoesNotExist = -1007;

    /// <summary>
    /// These four connectivity failures each get their own reason but all map to Unavailable.
    /// </summary>
    public const int ErrorNetworkNotAvailable = -1008;
    public const int ErrorIoException = -1009;
    public const int ErrorSocketTimeout = -1010;
    public const int ErrorConnectTimeout = -1011;

    /// <summary>No locally cached price for the item.</summary>
    public const int ErrorNotExistLocalPrice = -1012;

    /// <summary>Galaxy Store is not available.</summary>
    public const int ErrorNotAvailableShop = -1013;

    /// <summary>The SDK could not obtain an access token.</summary>
    public const int ErrorInvalidAccessToken = -1015;

    /// <summary>Whether the native handler reported success.</summary>
    public static bool IsSuccess(int errorCode) => errorCode == ErrorNone;

    /// <summary>
    /// Maps an SDK <c>errorCode</c> to the three-way outcome. Only a completed
    /// payment is <see cref="IapPurchaseOutcome.Purchased"/>; a cancelled sheet
    /// is <see cref="IapPurchaseOutcome.Cancelled"/>; every failure is
    /// <see cref="IapPurchaseOutcome.Unavailable"/>.
    /// </summary>
    public static IapPurchaseOutcome OutcomeFor(int errorCode) => errorCode switch
    {
        ErrorNone => IapPurchaseOutcome.Purchased,
        PaymentIsCanceled => IapPurchaseOutcome.Cancelled,
        _ => IapPurchaseOutcome.Unavailable,
    };

    /// <summary>
    /// Stable, machine-readable reason for an error code
    /// the frontend keys its localised copy on.
    /// </summary>
    public static string ReasonFor(int errorCode) => errorCode switch
    {
        ErrorNone => "none",
        PaymentIsCanceled => "payment_cancelled",
        ErrorInitialization => "initialization",
        ErrorNeedAppUpgrade => "need_app_upgrade",
        ErrorCommon => "common",
        ErrorAlreadyPurchased => "already_purchased",
        ErrorWhileRunning => "while_running",
        ErrorProductDoesNotExist => "product_does_not_exist",
        ErrorConfirmInbox => "confirm_inbox",
        ErrorItemGroupDoesNotExist => "item_group_does_not_exist",
        ErrorNetworkNotAvailable => "network_not_available",
        ErrorIoException => "ioexception",
        ErrorSocketTimeout => "socket_timeout",
        ErrorConnectTimeout => "connect_timeout",
        ErrorNotExistLocalPrice => "not_exist_local_price",
        ErrorNotAvailableShop => "not_available_shop",
        ErrorInvalidAccessToken => "invalid_access_token",
        _ => "unrecognised_status",
    };

    /// <summary>
    /// Whether a failure may still be settled by draining the store's
    /// unfinished purchases: only an already-purchased item qualifies.
    /// </summary>
    public static bool IsRecoverableByDrain(int errorCode) =>
        errorCode == ErrorAlreadyPurchased;

    /// <summary>Only subscriptions require acknowledgement.</summary>
    public static bool RequiresAcknowledgement(IapProductKind kind) => kind == IapProductKind.Subscription;

    /// <summary>Subscription for the subscription product type, otherwise consumable.</summary>
    public static IapProductKind KindOf(string productType)
    {
        // Product type casing from the plugin is not relied on; "Subscription" and "subscription"
        // both match.
        const StringComparison cmp = StringComparison.OrdinalIgnoreCase;

        // Any unknown, blank or null product type is treated as consumable, so it never needs
        // acknowledgement.
        return string.Equals(productType, ProductTypeSubscription, cmp)
            ? IapProductKind.Subscription
            : IapProductKind.Consumable;
    }

    /// <summary>
    /// Whether a queried store item is unsettled: it has a purchase id and an
    /// item id but is not yet acknowledged.
    /// </summary>
    public static bool IsUnsettled(SamsungOwnedProduct row)
    {
        // A row missing either id is not a completed payment and is never reported as unsettled.
        return !string.IsNullOrWhiteSpace(row.PurchaseId)
            && !string.IsNullOrWhiteSpace(row.ItemId)
            && row.Acknowledged != SamsungAcknowledgedState.Acknowledged;
    }

    /// <summary>
    /// Joins item ids into a comma-delimited list, skipping blank and duplicate
    /// ids. Ids containing a comma are skipped rather than escaped: a comma
    /// cannot round-trip through a delimited field.
    /// </summary>
    public static string JoinItemIds(IEnumerable<string>? ids)
    {
        if (ids is null)
        {
            return string.Empty;
        }

        var kept = new List<string>();
        foreach (var id in ids)
        {
            // Duplicates are matched ordinally and the first occurrence keeps its position, e.g.
            // ["a", "b", "a", "x,y", " "] joins to "a,b".
            if (string.IsNullOrWhiteSpace(id) || id.Contains(',')
                || kept.Contains(id, StringComparer.Ordinal))
            {
                continue;
            }

            kept.Add(id);
        }

        // An empty or all-rejected input gives the empty string, which SplitItemIds reads back as
        // an empty list.
        return string.Join(",", kept);
    }

    /// <summary>Splits a joined id list back, tolerating the empty and absent cases.</summary>
    public static IReadOnlyList<string> SplitItemIds(string joined)
    {
        if (string.IsNullOrWhiteSpace(joined))
        {
            return Array.Empty<string>();
        }

        // Entries are trimmed and empty ones dropped, so " a, ,b," splits to ["a", "b"].
        var parts = joined.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return parts.Length == 0 ? Array.Empty<string>() : parts;
    }
}

/// <summary>
/// One entry from the Samsung plugin's queried store list.
/// </summary>
/// <param name="PurchaseId">Non-empty once a payment has completed.</param>
/// <param name="ItemId">Non-empty once a payment has completed.</param>
/// <param name="ProductType">See <see cref="SamsungIapRules.ProductTypeItem"/> / <see cref="SamsungIapRules.ProductTypeSubscription"/>.</param>
/// <param name="Acknowledged">Whether the purchase has been acknowledged.</param>
public readonly record struct SamsungOwnedProduct(
    string PurchaseId,
    string ItemId,
    string ProductType,
    SamsungAcknowledgedState Acknowledged);
