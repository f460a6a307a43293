#nullable enable
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarreLor.Shared.DTOs.Credits;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// NewBalance and ErrorKey are optional. A result can carry only an outcome.
/// </summary>
public sealed record CreditPurchaseResult(
    CreditPurchaseOutcome Outcome,
    long? NewBalance = null,
    string? ErrorKey = null);

/// <summary>
/// Selector for the current platform's payment rail, so app-side services
/// don't branch on platform constants for purchase behaviour.
/// </summary>
public interface ICreditPurchasePlatform
{
    /// <summary>
    /// This lets callers choose between the native purchase path and other routes before calling
    /// BuyAsync.
    /// </summary>
    bool IsNativePurchaseAvailable { get; }

    Task<CreditPurchaseResult> BuyAsync(CreditPackDto pack, CancellationToken ct = default);

    /// <summary>
    /// Handles purchases the store reported earlier that have not yet been finished.
    /// </summary>
    Task DrainUnfinishedAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns pack prices from the store as strings, keyed by string.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetStorePricesAsync(
        IReadOnlyList<CreditPackDto> packs,
        CancellationToken ct = default);

    /// <summary>
    /// Which packs are purchasable on this platform right now. The default
    /// returns an empty map.
    /// </summary>
    public Task<IReadOnlyDictionary<string, PackAvailability>> QueryPackAvailabilityAsync(
        IReadOnlyList<CreditPackDto> packs,
        CancellationToken ct = default)
    {
        // The map uses ordinal comparison, so key lookups are case-sensitive. An empty map means
        // no availability is known.
        return Task.FromResult<IReadOnlyDictionary<string, PackAvailability>>(
            new Dictionary<string, PackAvailability>(System.StringComparer.Ordinal));
    }
}
