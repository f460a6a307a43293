using Microsoft.Extensions.Logging;

using GarreLor.App.Shared.Services.Iap;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Credits;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The native app's <see cref="ICreditPurchasePlatform"/>. Buying a pack runs one
/// <see cref="IIapPurchaseBridge.PurchaseAsync"/> against the platform billing SDK, hands the resulting
/// receipt to the API, then acknowledges the consumed purchase with the store so it cannot be bought twice.
/// Every failure maps to a non-throwing <see cref="CreditPurchaseOutcome"/> so the wallet surface renders an
/// honest state instead of crashing or claiming a purchase that never completed.
///
/// The receipt string is deliberately opaque here: it is whatever the API needs to verify and redeem, so the
/// same flow serves every store without this class parsing it.
/// </summary>
public sealed class NativeCreditPurchasePlatform : ICreditPurchasePlatform
{
    /// <summary>
    /// Diagnostic reason recorded when a redeem is refused while the local session is known to be signed out.
    /// </summary>
    public const string NotSignedInReason = "not_signed_in";

    private readonly IIapPurchaseBridge _bridge;
    private readonly IGarreLorApiClient _api;
    private readonly ILogger<NativeCreditPurchasePlatform> _logger;
    private readonly IIapDiagnostics _diagnostics;

    /// <summary>
    /// Optional local auth state, used only to tell a signed-out redeem failure apart from other redeem
    /// failures in logs and diagnostics.
    /// </summary>
    private readonly IAuthState? _authState;

    /// <summary>Wraps the injected bridge, backend api, logger, diagnostics mirror and (optionally)
    /// auth state. <paramref name="diagnostics"/> defaults to the no-op sink.</summary>
    public NativeCreditPurchasePlatform(
        IIapPurchaseBridge bridge,
        IGarreLorApiClient api,
        ILogger<NativeCreditPurchasePlatform> logger,
        IIapDiagnostics? diagnostics = null,
        IAuthState? authState = null)
    {
        _bridge = bridge;
        _api = api;
        _logger = logger;
        _diagnostics = diagnostics ?? NullIapDiagnostics.Instance;
        _authState = authState;
    }

    /// <summary>
    /// True only when the local session is known to be anonymous (<see cref="IAuthState.IsLoggedIn"/> false).
    /// A missing <see cref="IAuthState"/> counts as unknown, not signed out.
    /// </summary>
    private bool IsKnownSignedOut => _authState is { IsLoggedIn: false };

    /// <inheritdoc />
    public bool IsNativePurchaseAvailable => _bridge.IsAvailableFor(IapProductKind.Consumable);

    /// <inheritdoc />
    public async Task<CreditPurchaseResult> BuyAsync(CreditPackDto pack, CancellationToken ct = default)
    {
        // Checked before any SKU lookup so a build without a consumable-capable bridge reports
        // Unavailable and never reaches the store.
        if (!IsNativePurchaseAvailable)
        {
            _logger.LogWarning("BuyAsync called but native IAP is unavailable.");
            await _diagnostics.CaptureAsync("purchase.request", "credits_bridge_unavailable",
                $"A credit pack purchase ({pack.PackId}) was requested on a build whose store bridge " +
                $"cannot sell consumables.", IapDiagnosticLevel.Warning, new(Provider: _bridge.StoreProvider, Kind: "Consumable"));
            return new CreditPurchaseResult(CreditPurchaseOutcome.Unavailable, ErrorKey: "Wallet_BuyUnavailable");
        }

        // An unrecognised store provider yields null here, which the next check treats the same as
        // a pack with no SKU for that store.
        var productId = ProductIdFor(pack, _bridge.StoreProvider);
        if (string.IsNullOrEmpty(productId))
        {
            _logger.LogWarning("No {Provider} product id on pack {PackId}.", _bridge.StoreProvider, pack.PackId);
            await _diagnostics.CaptureAsync("productdata.sku_missing", "no_sku_for_provider",
                $"Credit pack {pack.PackId} carries no {_bridge.StoreProvider ?? "(no provider)"} product id, so " +
                $"it cannot be sold on this build.", IapDiagnosticLevel.Error, new(Provider: _bridge.StoreProvider, Kind: "Consumable"));
            return new CreditPurchaseResult(CreditPurchaseOutcome.Unavailable, ErrorKey: "Wallet_BuyUnavailable");
        }

        // Any exception from the billing SDK becomes Failed rather than propagating, so the wallet
        // never crashes on a store error.
        IapPurchaseAttempt attempt;
        try
        {
            attempt = await _bridge.PurchaseAsync(productId, IapProductKind.Consumable, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "PurchaseAsync threw for {ProductId}.", productId);
            return new CreditPurchaseResult(CreditPurchaseOutcome.Failed, ErrorKey: "Wallet_BuyError");
        }

        // A user cancel is not an error, so it carries no ErrorKey and records no diagnostic.
        if (attempt.Outcome == IapPurchaseOutcome.Cancelled)
        {
            return new CreditPurchaseResult(CreditPurchaseOutcome.Cancelled);
        }
        // A null Result is treated as Unavailable even when the outcome claims success, because
        // there is no receipt to redeem.
        if (attempt.Outcome == IapPurchaseOutcome.Unavailable || attempt.Result is null)
        {
            return new CreditPurchaseResult(CreditPurchaseOutcome.Unavailable, ErrorKey: "Wallet_BuyUnavailable");
        }

        return await RedeemAndFinishAsync(attempt.Result, ct);
    }

    /// <inheritdoc />
    public async Task DrainUnfinishedAsync(CancellationToken ct = default)
    {
        // This checks IsNativelyAvailable rather than consumable availability, because the drain
        // also settles subscription purchases.
        if (!_bridge.IsNativelyAvailable)
        {
            return;
        }

        IReadOnlyList<IapPurchaseResult> unfinished;
        try
        {
            unfinished = await _bridge.GetUnfinishedAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "GetUnfinishedAsync threw.");
            return;
        }

        // Purchases are processed one at a time; a failure in one is logged inside the redeem
        // helpers and does not stop the rest.
        foreach (var purchase in unfinished)
        {
            if (purchase.Kind == IapProductKind.Subscription)
            {
                await RedeemSubscriptionAndFinishAsync(purchase, ct);
            }
            else
            {
                await RedeemAndFinishAsync(purchase, ct);
            }
        }
    }

    /// <summary>
    /// Redeems a subscription receipt at the provider-matching endpoint, acknowledging the purchase only once
    /// the API confirms entitlement. A purchase the API did not entitle — or one whose redeem threw — is
    /// left unfinished so the next drain retries it. An unrecognized provider also stays unfinished; it is
    /// logged as a warning and captured as an error diagnostic.
    /// </summary>
    private async Task RedeemSubscriptionAndFinishAsync(IapPurchaseResult purchase, CancellationToken ct)
    {
        // The cast on the first arm gives the switch expression its delegate type; the other
        // method groups convert to it.
        var redeem = purchase.Provider switch
        {
            "google" => (Func<string, string, CancellationToken, Task<IapRedemptionResultDto?>>)_api.RedeemGoogleReceiptAsync,
            "apple" => _api.RedeemAppleReceiptAsync,
            "amazon" => _api.RedeemAmazonReceiptAsync,
            "samsung" => _api.RedeemSamsungReceiptAsync,
            _ => null,
        };
        // An unmapped provider leaves the purchase unfinished, so it comes back on every drain
        // until an arm is added.
        if (redeem is null)
        {
            _logger.LogWarning(
                "Unknown subscription provider {Provider} for {ProductId}; leaving it unfinished.",
                purchase.Provider, purchase.ProductId);
            await _diagnostics.CaptureAsync("redeem", "unknown_provider",
                $"No redemption endpoint is mapped for store provider '{purchase.Provider}', so the purchase of " +
                $"{purchase.ProductId} stays unsettled. A new store needs an arm in every provider switch.",
                IapDiagnosticLevel.Error, DiagnosticContextFor(purchase));
            return;
        }

        IapRedemptionResultDto? result;
        try
        {
            result = await redeem(purchase.Receipt, purchase.ProductId, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Subscription redeem threw for {ProductId}.", purchase.ProductId);
            return;
        }

        // Only these two statuses count as entitled; a null result or any other status leaves the
        // purchase open for retry.
        var granted = result?.Status is "activated" or "already_subscribed_same_provider";
        if (!granted)
        {
            // A known signed-out session gets its own diagnostic reason so it is not mistaken for a rejected grant.
            var signedOut = IsKnownSignedOut;
            _logger.LogWarning(
                "Subscription redeem returned {Status} for {ProductId} (signedOut={SignedOut}); leaving it unfinished.",
                result?.Status, purchase.ProductId, signedOut);
            await _diagnostics.CaptureAsync("entitlement",
                signedOut ? NotSignedInReason : (result?.Status ?? "no_response"),
                signedOut
                    ? $"The {purchase.Provider} purchase of {purchase.ProductId} could not be redeemed because " +
                      $"nobody is signed in, so the receipt was posted without a usable session and our API refused " +
                      $"it. The purchase stays unsettled and will settle on sign-in."
                    : $"Our API did not grant Premium for the {purchase.Provider} purchase of {purchase.ProductId} " +
                      $"(status {result?.Status ?? "none"}). The purchase stays unsettled and the " +
                      $"drain will retry it.",
                IapDiagnosticLevel.Error, DiagnosticContextFor(purchase));
            return;
        }
        _diagnostics.Trail("entitlement",
            $"Premium granted for the {purchase.Provider} purchase of {purchase.ProductId}.",
            DiagnosticContextFor(purchase));

        // Finish runs only after entitlement is confirmed; a throw here is only logged, since the
        // next drain retries the finish.
        try
        {
            await _bridge.FinishAsync(purchase, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "FinishAsync threw after a successful subscription redeem for {ProductId}.", purchase.ProductId);
        }
    }

    /// <summary>
    /// Hands the purchase's receipt to the redemption endpoint and acknowledges + consumes the purchase
    /// once the API confirms the credits. A purchase the API did not credit (verification
    /// failed, not signed in, network outage) is left unfinished, so the next
    /// <see cref="DrainUnfinishedAsync"/> gets another chance at it.
    /// </summary>
    private async Task<CreditPurchaseResult> RedeemAndFinishAsync(IapPurchaseResult purchase, CancellationToken ct)
    {
        // Null means the API granted no credits, which differs from an exception; both leave the
        // purchase unfinished.
        long? newBalance;
        try
        {
            newBalance = await _api.RedeemCreditIapAsync(purchase.Provider, purchase.Receipt, purchase.ProductId, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "RedeemCreditIapAsync threw for {ProductId}.", purchase.ProductId);
            return new CreditPurchaseResult(CreditPurchaseOutcome.Failed, ErrorKey: "Wallet_BuyError");
        }

        // Returning before FinishAsync keeps the purchase with the store, so a later drain or
        // sign-in can redeem it again.
        if (newBalance is null)
        {
            // A known signed-out session gets its own diagnostic reason so it is not mistaken for a failed verification.
            var signedOut = IsKnownSignedOut;
            _logger.LogWarning(
                "Redeem returned null for {ProductId} (signedOut={SignedOut}); leaving purchase unfinished.",
                purchase.ProductId, signedOut);
            await _diagnostics.CaptureAsync("entitlement",
                signedOut ? NotSignedInReason : "credits_not_granted",
                signedOut
                    ? $"The {purchase.Provider} purchase of {purchase.ProductId} could not be redeemed for credits " +
                      $"because nobody is signed in, so the receipt was posted without a usable session and our API " +
                      $"refused it. The purchase stays unsettled and will settle on sign-in."
                    : $"Our API granted no credits for the {purchase.Provider} purchase of {purchase.ProductId}. The " +
                      $"purchase stays unsettled and the drain will retry it.",
                IapDiagnosticLevel.Error, DiagnosticContextFor(purchase));
            return new CreditPurchaseResult(CreditPurchaseOutcome.Failed, ErrorKey: "Wallet_BuyError");
        }
        _diagnostics.Trail("entitlement",
            $"Credits granted for the {purchase.Provider} purchase of {purchase.ProductId}.",
            DiagnosticContextFor(purchase));

        try
        {
            await _bridge.FinishAsync(purchase, ct);
        }
        catch (Exception ex)
        {
            // The API has already granted the credits and the next drain retries the finish,
            // so the purchase still reports Completed.
            _logger.LogWarning(ex, "FinishAsync threw after successful redeem for {ProductId}.", purchase.ProductId);
        }

        // The balance reported is the one the API returned, even if acknowledging the purchase
        // with the store failed.
        return new CreditPurchaseResult(CreditPurchaseOutcome.Completed, newBalance);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<string, string>> GetStorePricesAsync(
        IReadOnlyList<CreditPackDto> packs, CancellationToken ct = default)
    {
        var empty = new Dictionary<string, string>(StringComparer.Ordinal);
        // A null or empty pack list, or no native purchasing, yields an empty map rather than an
        // error.
        if (!IsNativePurchaseAvailable || packs is null || packs.Count == 0)
        {
            return empty;
        }

        // PackId -> store product id, skipping packs that have no product id for the current store provider.
        var skuByPackId = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pack in packs)
        {
            var sku = ProductIdFor(pack, _bridge.StoreProvider);
            if (!string.IsNullOrEmpty(sku))
            {
                // A later pack with the same PackId overwrites an earlier one's SKU.
                skuByPackId[pack.PackId] = sku;
            }
        }
        if (skuByPackId.Count == 0)
        {
            return empty;
        }

        // Only consumable product info is requested.
        IReadOnlyDictionary<string, IapProductInfo> info;
        try
        {
            // SKUs are de-duplicated because several packs may share one store product.
            var task = _bridge.GetProductInfoAsync(skuByPackId.Values.Distinct(StringComparer.Ordinal).ToList(), IapProductKind.Consumable, ct);
            // A bridge may return a null task instead of a result; that is treated the same as no
            // prices.
            if (task is null)
            {
                return empty;
            }
            info = await task;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "GetProductInfoAsync threw while fetching credit-pack store prices.");
            return empty;
        }

        if (info is null || info.Count == 0)
        {
            return empty;
        }

        var byPackId = new Dictionary<string, string>(StringComparer.Ordinal);
        // Packs whose SKU the store did not return are left out, so callers must handle a missing
        // price.
        foreach (var (packId, sku) in skuByPackId)
        {
            if (info.TryGetValue(sku, out var product))
            {
                byPackId[packId] = product.FormattedPrice;
            }
        }
        return byPackId;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<string, PackAvailability>> QueryPackAvailabilityAsync(
        IReadOnlyList<CreditPackDto> packs, CancellationToken ct = default)
    {
        var result = new Dictionary<string, PackAvailability>(StringComparer.Ordinal);
        if (!IsNativePurchaseAvailable || packs is null || packs.Count == 0)
        {
            return result;
        }

        // Same pack-id -> store sku mapping the store-prices path uses.
        var skuByPackId = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pack in packs)
        {
            var sku = ProductIdFor(pack, _bridge.StoreProvider);
            if (!string.IsNullOrEmpty(sku))
            {
                skuByPackId[pack.PackId] = sku;
            }
        }
        if (skuByPackId.Count == 0)
        {
            return result;
        }

        IReadOnlyDictionary<string, IapProductAvailabilityResult> probe;
        try
        {
            // De-duplicated for the same reason as the price query.
            var task = _bridge.QueryProductAvailabilityAsync(skuByPackId.Values.Distinct(StringComparer.Ordinal).ToList(), ct);
            if (task is null)
            {
                return ProbeFailedResultOrEmpty(skuByPackId);
            }
            probe = await task;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "QueryProductAvailabilityAsync threw while probing credit-pack availability.");
            return ProbeFailedResultOrEmpty(skuByPackId);
        }

        // An empty probe counts as a whole-probe failure, not as every pack being unavailable.
        if (probe is null || probe.Count == 0)
        {
            return ProbeFailedResultOrEmpty(skuByPackId);
        }

        var byPackId = new Dictionary<string, PackAvailability>(StringComparer.Ordinal);
        foreach (var (packId, sku) in skuByPackId)
        {
            if (probe.TryGetValue(sku, out var outcome))
            {
                // Packs missing from the probe are omitted rather than marked Unavailable.
                byPackId[packId] = outcome.IsAvailable ? PackAvailability.Available : PackAvailability.Unavailable;
            }
        }
        return byPackId;
    }

    /// <summary>
    /// The whole-probe-failed result: for the Amazon and Samsung bridges every pack is marked
    /// <see cref="PackAvailability.ProbeFailed"/>; for the other bridges the result is empty.
    /// </summary>
    private Dictionary<string, PackAvailability> ProbeFailedResultOrEmpty(Dictionary<string, string> skuByPackId)
    {
        var result = new Dictionary<string, PackAvailability>(StringComparer.Ordinal);
        // Only these two providers report ProbeFailed; for the others, callers get an empty map
        // just as when no probe ran.
        if (_bridge.StoreProvider is not ("amazon" or "samsung"))
        {
            return result;
        }

        foreach (var packId in skuByPackId.Keys)
        {
            result[packId] = PackAvailability.ProbeFailed;
        }
        return result;
    }

    /// <summary>
    /// Context for consumable/restore diagnostics: the store, product, receipt correlation hash and kind.
    /// </summary>
    private static IapDiagnosticContext DiagnosticContextFor(IapPurchaseResult purchase) => new(
        purchase.Provider,
        purchase.ProductId,
        IapTelemetryRedaction.Correlate(purchase.Receipt),
        Kind: purchase.Kind.ToString());

    /// <summary>
    /// Provider keys are matched exactly and case-sensitively; any other value returns null.
    /// </summary>
    private static string? ProductIdFor(CreditPackDto pack, string provider) => provider switch
    {
        "apple" => pack.AppleProductId,
        "google" => pack.GoogleProductId,
        "amazon" => pack.AmazonProductId,
        "samsung" => pack.SamsungProductId,
        _ => null,
    };
}
