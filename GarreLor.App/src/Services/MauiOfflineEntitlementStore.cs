/*
 * Caches confirmed premium status per account and decides offline entitlement from it. Only
 * positive confirmations are written, so the stored time is the last moment premium was confirmed.
 * EvaluateAsync hands that time, the connectivity state, the live status and the current time to
 * OfflineEntitlement.Evaluate.
 */
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Services;

/// <summary>MAUI entitlement cache, stored per account. Only confirmed premium status is recorded.</summary>
public sealed class MauiOfflineEntitlementStore : IOfflineEntitlementStore
{
    private readonly IOfflineStorePaths _paths;
    private readonly IOfflineStoreFactory _factory;
    private readonly IConnectivityState _connectivity;
    private readonly TimeProvider _timeProvider;

    public MauiOfflineEntitlementStore(
        IOfflineStorePaths paths,
        IOfflineStoreFactory factory,
        IConnectivityState connectivity,
        TimeProvider timeProvider)
    {
        _paths = paths;
        _factory = factory;
        _connectivity = connectivity;
        _timeProvider = timeProvider;
    }

    public bool IsSupported => true;

    public async Task RecordConfirmedAsync(string sub, bool isPremium, CancellationToken ct = default)
    {
        // A non-premium result writes nothing and leaves any earlier record in place.
        if (string.IsNullOrEmpty(sub) || !isPremium) return;

        await using var store = _factory.Open(_paths.DatabasePathFor(sub));
        await store.UpsertEntitlementAsync(
            new CachedEntitlementRecord(sub, true, _timeProvider.GetUtcNow()), ct).ConfigureAwait(false);
    }

    public async Task<OfflineEntitlementDecision> EvaluateAsync(string sub, bool liveIsPremium, CancellationToken ct = default)
    {
        var isOnline = _connectivity.IsOnline;
        DateTimeOffset? lastConfirmed = null;

        // An empty sub opens no store, so the evaluation runs with no last-confirmed time.
        if (!string.IsNullOrEmpty(sub))
        {
            await using var store = _factory.Open(_paths.DatabasePathFor(sub));
            var record = await store.GetEntitlementAsync(sub, ct).ConfigureAwait(false);
            lastConfirmed = record?.LastConfirmedUtc;
        }

        return OfflineEntitlement.Evaluate(isOnline, liveIsPremium, lastConfirmed, _timeProvider.GetUtcNow());
    }
}
