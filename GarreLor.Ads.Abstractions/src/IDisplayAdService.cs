namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Provider seam for display advertising (banners and interstitials) — one implementation per ad network, each wrapping that network's own API.
/// </summary>
public interface IDisplayAdService
{
    /// <summary>The display-ad network / provider identifier shown on the slot (e.g. "Google AdSense").</summary>
    string ProviderName { get; }

    /// <summary>
    /// Gets a banner for the given placement, or <see langword="null"/> when the network has no fill.
    /// </summary>
    Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default);

    /// <summary>
    /// Gets an interstitial for the given placement, or <see langword="null"/> when the network has no fill.
    /// </summary>
    Task<InterstitialAd?> GetInterstitialAsync(AdPlacement placement, CancellationToken ct = default);

    /// <summary>
    /// Releases the banner the provider holds for <paramref name="placement"/>. A network whose banners
    /// live only in the page's markup holds nothing of its own, so by default there is nothing to release.
    /// </summary>
    Task ClearBannerAsync(AdPlacement placement, CancellationToken ct = default) => Task.CompletedTask;
}
