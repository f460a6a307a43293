using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Web;

/// <summary>
/// The web's IAdSenseRuntimeSource backed by IOptions over GoogleAdSenseOptions. The
/// interstitial placement falls back to <see cref="GoogleAdSenseOptions.InterstitialSlotId"/>.
/// </summary>
public sealed class OptionsAdSenseRuntimeSource : IAdSenseRuntimeSource
{
    private readonly IOptions<GoogleAdSenseOptions> _options;

    public OptionsAdSenseRuntimeSource(IOptions<GoogleAdSenseOptions> options)
    {
        _options = options;
    }

    // No runtime override from this source; the registered IOptions value wins.
    public bool? TestModeOverride => null;

    public string? GetSlotId(AdPlacement placement)
    {
        // Read on every call, so each request sees the current IOptions value.
        var opts = _options.Value;
        // Linear scan instead of the indexer: a dictionary rebuilt by configuration binding may
        // not keep the case-insensitive comparer.
        var raw = FindValueIgnoreCase(opts.SlotIds, placement.ToString());
        if (string.IsNullOrWhiteSpace(raw) && placement == AdPlacement.ReaderInterstitial)
        {
            raw = opts.InterstitialSlotId;
        }

        // Normalises blank or whitespace values to null, meaning no ad.
        return string.IsNullOrWhiteSpace(raw) ? null : raw;
    }

    private static string? FindValueIgnoreCase(IReadOnlyDictionary<string, string> dict, string key)
    {
        foreach (var kv in dict)
        {
            if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return kv.Value;
            }
        }

        return null;
    }
}
