using GarreLor.Ads.Abstractions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The mobile host's display ads: the native provider first (when one is registered); when it
/// has no ad, house ads fill the slot, but only where the in-app web-ads policy allows web ads.
/// </summary>
public sealed class ChainedDisplayAdService(
    IDisplayAdService? primary,
    IDisplayAdService houseAds,
    IAppWebAdsPolicy policy) : IDisplayAdService
{
    public string ProviderName => primary is null ? houseAds.ProviderName : primary.ProviderName + "+" + houseAds.ProviderName;

    public async Task<BannerAd?> GetBannerAsync(AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        var ad = primary is null ? null : await primary.GetBannerAsync(placement, preferredSize, ct);
        if (ad is not null || !policy.InAppWebAdsEnabled) return ad;
        return await houseAds.GetBannerAsync(placement, preferredSize, ct);
    }

    public async Task<InterstitialAd?> GetInterstitialAsync(AdPlacement placement, CancellationToken ct = default)
    {
        var ad = primary is null ? null : await primary.GetInterstitialAsync(placement, ct);
        if (ad is not null || !policy.InAppWebAdsEnabled) return ad;
        return await houseAds.GetInterstitialAsync(placement, ct);
    }

    public async Task ClearBannerAsync(AdPlacement placement, CancellationToken ct = default)
    {
        if (primary is not null) await primary.ClearBannerAsync(placement, ct);
        await houseAds.ClearBannerAsync(placement, ct);
    }
}
