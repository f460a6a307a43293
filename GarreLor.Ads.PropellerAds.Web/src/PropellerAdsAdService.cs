using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.PropellerAds.Web;

/// <summary>
/// Display ad provider that never returns a banner or an interstitial. It
/// still exposes the configured in-page snippet and a provider name.
/// </summary>
public sealed class PropellerAdsAdService : IDisplayAdService
{
    public const string NetworkName = "PropellerAds";

    private readonly PropellerAdsOptions _options;

    public PropellerAdsAdService(IOptions<PropellerAdsOptions> options)
    {
        // Options are read once here, so a settings change reaches only instances created in later
        // scopes.
        _options = options.Value;
    }

    public string ProviderName => "PropellerAds (Monetag IPP)";

    /// <summary>
    /// This is an empty string when the section sets no snippet, so callers get text rather than
    /// null.
    /// </summary>
    public string IppSnippet => _options.IppSnippet;

    /// <summary>Monetag web push is retired: no banner for any placement.</summary>
    public Task<BannerAd?> GetBannerAsync(
        AdPlacement placement, AdSize preferredSize, CancellationToken ct = default)
    {
        // A completed task holding null means no banner. The placement and size are never
        // consulted.
        return Task.FromResult<BannerAd?>(null);
    }

    /// <summary>Monetag web push is retired: no interstitial for any placement.</summary>
    public Task<InterstitialAd?> GetInterstitialAsync(
        AdPlacement placement, CancellationToken ct = default)
    {
        // Like the banner path, this returns null at once and never looks at the placement or the
        // token.
        return Task.FromResult<InterstitialAd?>(null);
    }
}
