using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Advertica.Web;
using GarreLor.Ads.Google.Web;
using GarreLor.Ads.House.Web;
using GarreLor.Ads.MediaNet.Web;
using GarreLor.Ads.PropellerAds.Web;
using GarreLor.Ads.Samples.Web;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Picks the concrete network on every call, not once per instance, so a snapshot that changes at
/// runtime switches networks on the next render. Each concrete network must be registered in the
/// container, or GetRequiredService throws.
/// </summary>
public sealed class DynamicDisplayAdService(
    IAdsRuntimeConfigState state,
    IServiceProvider services,
    ILogger<DynamicDisplayAdService> logger) : IDisplayAdService, IStoryAttributableDisplayAdService
{
    /// <summary>
    /// A fixed label for this dispatcher, not the name of the network that ends up serving the ad.
    /// </summary>
    public string ProviderName => "Dynamic (web)";

    public async Task<BannerAd?> GetBannerAsync(
        AdPlacement placement,
        AdSize preferredSize,
        CancellationToken ct = default)
    {
        var active = await ResolveAsync(ct);
        // A null from ResolveAsync means no snapshot yet, and it reaches the caller as "no ad"
        // rather than an error.
        return active is null ? null : await active.GetBannerAsync(placement, preferredSize, ct);
    }

    public async Task<BannerAd?> GetBannerAsync(
        AdPlacement placement,
        AdSize preferredSize,
        int storyId,
        CancellationToken ct = default)
    {
        var active = await ResolveAsync(ct);
        if (active is null)
        {
            return null;
        }

        // Networks without story attribution still get the banner request, and the storyId is
        // dropped rather than failing the call.
        return active is IStoryAttributableDisplayAdService attributable
            ? await attributable.GetBannerAsync(placement, preferredSize, storyId, ct)
            : await active.GetBannerAsync(placement, preferredSize, ct);
    }

    public async Task<InterstitialAd?> GetInterstitialAsync(
        AdPlacement placement,
        CancellationToken ct = default)
    {
        var active = await ResolveAsync(ct);
        return active is null ? null : await active.GetInterstitialAsync(placement, ct);
    }

    private async Task<IDisplayAdService?> ResolveAsync(CancellationToken ct)
    {
        // GetAsync lands the cached-or-fresh snapshot into the state first.
        var config = await state.GetAsync(ct);

        // Snapshot still absent AFTER the fetch (cold cache and the config call failed).
        // Returning null renders empty for THIS pass instead of falling through to Samples.
        if (state.Current is null)
        {
            // Information level, not warning, because a missing snapshot on a cold start is
            // expected and clears once the config arrives.
            logger.LogInformation(
                "Web ads: no runtime-config snapshot has landed yet (cold cache / API " +
                "unreachable) — rendering NOTHING this pass rather than guessing the demo " +
                "network. The next render after the snapshot arrives emits the real " +
                "network's tags.");
            return null;
        }

        logger.LogDebug(
            "Web ads: resolved display network '{WebDisplay}' from the runtime snapshot.",
            config.WebDisplay);

        // Name matching ignores case, so "google" and "GOOGLE" both select AdSense. A null
        // WebDisplay matches no arm and reaches the fallback, which logs it as unknown.
        return config.WebDisplay switch
        {
            var network when string.Equals(network, "Google", StringComparison.OrdinalIgnoreCase) =>
                services.GetRequiredService<GoogleAdSenseAdService>(),

            var network when string.Equals(network, "MediaNet", StringComparison.OrdinalIgnoreCase) =>
                services.GetRequiredService<MediaNetAdService>(),
            var network when string.Equals(network, "PropellerAds", StringComparison.OrdinalIgnoreCase) =>
                services.GetRequiredService<PropellerAdsAdService>(),
            var network when string.Equals(network, "Advertica", StringComparison.OrdinalIgnoreCase) =>
                services.GetRequiredService<AdverticaAdService>(),

            var network when string.Equals(network, "House", StringComparison.OrdinalIgnoreCase) =>
                services.GetRequiredService<HouseAdService>(),

            var network when string.Equals(network, "Samples", StringComparison.OrdinalIgnoreCase) =>
                services.GetRequiredService<SampleWebAdService>(),

            // Fallback — snapshot landed but names an unknown network. Don't render a real
            // network we weren't asked for; fall back to Samples so the slot still produces
            // SOMETHING visible.
            _ => FallbackOnUnknown(config.WebDisplay),
        };
    }

    /// <summary>
    /// Snapshot landed with a network name the switch doesn't recognise.
    /// Falls back to Samples and logs a warning so the misconfigured value can be spotted.
    /// </summary>
    private IDisplayAdService FallbackOnUnknown(string? requested)
    {
        // Warning level so a mistyped network name stands out from the routine debug resolution
        // log.
        logger.LogWarning(
            "AdsRuntimeConfig.WebDisplay='{Requested}' is not a known web provider — falling back to Samples.",
            requested);
        return services.GetRequiredService<SampleWebAdService>();
    }
}
