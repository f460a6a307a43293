namespace GarreLor.Ads.Abstractions;

/// <summary>
/// The default <see cref="IAdAudience"/>: every audience is shown ads. A distribution whose monetisation
/// model differs registers its own <see cref="IAdAudience"/> after <see cref="ServiceCollectionExtensions.AddGarreLorAdsCore"/>.
/// </summary>
public sealed class AlwaysShowAdsAudience : IAdAudience
{
    public bool ShouldShowAds => true;
}
