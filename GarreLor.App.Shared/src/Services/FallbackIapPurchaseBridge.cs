/*
 * Stands in for a platform in-app purchase bridge when none is registered. It reports no native
 * support, no product kind as available and no store, answers every purchase with an Unavailable
 * attempt, and treats finishing as already done.
 */
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services.Iap;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Fallback used when no platform IAP bridge is registered. Every call no-ops
/// gracefully — <see cref="IapPurchaseAttempt.Unavailable"/>, empty unfinished list, purchases logged at
/// Information level.
/// </summary>
public sealed class FallbackIapPurchaseBridge : IIapPurchaseBridge
{
    private readonly ILogger<FallbackIapPurchaseBridge> _logger;

    public FallbackIapPurchaseBridge(ILogger<FallbackIapPurchaseBridge> logger)
    {
        _logger = logger;
    }

    public bool IsNativelyAvailable => false;

    public bool IsAvailableFor(IapProductKind kind) => false;

    public string? StoreProvider => null;

    public Task<IapPurchaseAttempt> PurchaseAsync(string productId, IapProductKind kind, CancellationToken ct)
    {
        _logger.LogInformation("FallbackIapPurchaseBridge.PurchaseAsync({ProductId}, {Kind}) — IAP not available on this platform.", productId, kind);
        // Returns an Unavailable attempt instead of throwing, so callers see the missing store as
        // an ordinary outcome.
        return Task.FromResult(IapPurchaseAttempt.Unavailable());
    }

    public Task FinishAsync(IapPurchaseResult purchase, CancellationToken ct)
    {
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<IapPurchaseResult>> GetUnfinishedAsync(CancellationToken ct)
    {
        // An empty list leaves nothing for callers to finish or replay.
        return Task.FromResult<IReadOnlyList<IapPurchaseResult>>(Array.Empty<IapPurchaseResult>());
    }
}
