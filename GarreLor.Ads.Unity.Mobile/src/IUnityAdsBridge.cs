using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Unity.Mobile;

/// <summary>
/// Mobile-only wrapping of <see cref="IMobileDisplayBridge"/> — no desktop equivalent of Unity's mobile ad SDK.
/// </summary>
public interface IUnityAdsBridge : IMobileDisplayBridge
{
    /// <summary>
    /// True when the SDK initialised; false is treated by the service as a transient failure to
    /// retry.
    /// </summary>
    Task<bool> InitializeAsync(string gameId, bool testMode, CancellationToken ct = default);

    Task<bool> ShowRewardedAsync(string placementId, CancellationToken ct = default);

    /// <summary>
    /// May fire at any time after initialisation, not only during a load call.
    /// </summary>
    event EventHandler<MobileImpressionEventArgs>? ImpressionReported;
}
