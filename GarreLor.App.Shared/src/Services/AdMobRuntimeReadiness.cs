using GarreLor.Ads.Google.Mobile;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The AdMob provider's view of the host's runtime configuration: ready once the
/// readiness-critical caches (ads runtime configuration and ad units) hold a live snapshot.
/// </summary>
public sealed class AdMobRuntimeReadiness(IColdCachePrimer primer) : IAdMobRuntimeReadiness
{
    public bool IsReady => ColdCacheNames.ReadinessCritical.All(primer.IsLive);

    /// <summary>Waits at most the primer's readiness budget; false when the caches did not go live in it.</summary>
    public Task<bool> WaitUntilReadyAsync(CancellationToken ct = default) =>
        primer.WaitUntilLiveAsync(ColdCacheNames.ReadinessCritical, primer.ReadinessBudget, ct);
}
