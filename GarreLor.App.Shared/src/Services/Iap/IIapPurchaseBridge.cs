#nullable enable
// @patterns Facade

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Narrow bridge for native store in-app purchases. Platform projects
/// provide the store implementations.
/// </summary>
public interface IIapPurchaseBridge
{
    /// <summary>
    /// This is the overall availability flag. IsAvailableFor narrows the answer to a single product
    /// kind.
    /// </summary>
    bool IsNativelyAvailable { get; }

    /// <summary>
    /// Whether this platform has a native store surface for <paramref name="kind"/>.
    /// </summary>
    bool IsAvailableFor(IapProductKind kind);

    /// <summary>
    /// This is the identifier recorded with each purchase, as IapPurchaseResult.Provider.
    /// </summary>
    string StoreProvider { get; }

    /// <summary>
    /// The attempt has a non-null Result only when the outcome is Purchased.
    /// </summary>
    Task<IapPurchaseAttempt> PurchaseAsync(string productId, IapProductKind kind, CancellationToken ct);

    /// <summary>
    /// Finish the purchase only after it has been handled. Until then, it may still appear in
    /// GetUnfinishedAsync.
    /// </summary>
    Task FinishAsync(IapPurchaseResult purchase, CancellationToken ct);

    /// <summary>
    /// These are purchases completed in the store but not yet passed to FinishAsync.
    /// </summary>
    Task<IReadOnlyList<IapPurchaseResult>> GetUnfinishedAsync(CancellationToken ct);

    /// <summary>
    /// Checks whether a set of store product ids are currently purchasable
    /// on this platform. Defaults to an empty map.
    /// </summary>
    Task<IReadOnlyDictionary<string, IapProductAvailabilityResult>> QueryProductAvailabilityAsync(
        IReadOnlyCollection<string> productIds,
        CancellationToken ct)
    {
        // The default uses ordinal, case-sensitive keys. Ids missing from the map should be read
        // as unknown, not as purchasable.
        return Task.FromResult<IReadOnlyDictionary<string, IapProductAvailabilityResult>>(
            new Dictionary<string, IapProductAvailabilityResult>(System.StringComparer.Ordinal));
    }

    /// <summary>
    /// Localized store display name/price for each id. Defaults to an empty map.
    /// </summary>
    Task<IReadOnlyDictionary<string, IapProductInfo>> GetProductInfoAsync(
        IReadOnlyCollection<string> productIds,
        IapProductKind kind,
        CancellationToken ct)
    {
        // Ids the store does not report are simply absent from the map. Callers need a fallback
        // display for them.
        return Task.FromResult<IReadOnlyDictionary<string, IapProductInfo>>(
            new Dictionary<string, IapProductInfo>(StringComparer.Ordinal));
    }
}
