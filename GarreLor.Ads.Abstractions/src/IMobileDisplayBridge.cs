namespace GarreLor.Ads.Abstractions;

/// <summary>
/// The platform half of a mobile display-ad provider: the app head implements it over the network's native SDK, and the
/// provider (an <see cref="IDisplayAdService"/>) asks it for creatives by the network's own unit id.
/// </summary>
public interface IMobileDisplayBridge
{
    /// <summary>True when the native SDK can serve ads on this device right now; every load is a no-fill otherwise.</summary>
    bool IsAvailable { get; }

    /// <summary>Loads a banner from the network unit <paramref name="unitId"/>; <see langword="null"/> on no-fill.</summary>
    Task<BannerAd?> LoadBannerAsync(string unitId, AdSize size, CancellationToken ct);

    /// <summary>Loads an interstitial from the network unit <paramref name="unitId"/>; <see langword="null"/> on no-fill.</summary>
    Task<InterstitialAd?> LoadInterstitialAsync(string unitId, CancellationToken ct);

    /// <summary>Drops the banner the bridge currently holds.</summary>
    void ClearBanner();
}
