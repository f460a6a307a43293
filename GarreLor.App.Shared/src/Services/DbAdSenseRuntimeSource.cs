using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Google.Web;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The admin board's web-ad slot editor (/management/ads), handed to
/// <see cref="GoogleAdSenseAdService"/>. The live slot map comes from the shared web-ad state
/// (<see cref="IAdSenseSlotState"/>). <see cref="OptionsAdSenseRuntimeSource"/> remains the fallback
/// before a live snapshot exists and when the served snapshot has no usable row for the asked placement.
/// See <see cref="DbAdMobRuntimeSource"/> for the mobile counterpart.
/// </summary>
public sealed class DbAdSenseRuntimeSource : IAdSenseRuntimeSource
{
    private readonly IAdSenseSlotState _slots;
    private readonly IAdsRuntimeConfigState _runtimeConfig;
    private readonly OptionsAdSenseRuntimeSource _fallback;

    public DbAdSenseRuntimeSource(
        IAdSenseSlotState slots,
        IAdsRuntimeConfigState runtimeConfig,
        OptionsAdSenseRuntimeSource fallback)
    {
        _slots = slots;
        _runtimeConfig = runtimeConfig;
        _fallback = fallback;
    }

    // Reads the cached snapshot synchronously; null when it has not been loaded.
    public bool? TestModeOverride => _runtimeConfig.Current?.WebTestMode;

    public string? GetSlotId(AdPlacement placement)
    {
        if (!_slots.HasLiveSnapshot)
        {
            // With no live snapshot the options fallback decides alone; no cold-read logging
            // happens on web.
            return _fallback.GetSlotId(placement);
        }

        // Rows are keyed by the enum member name.
        var placementName = placement.ToString();
        foreach (var slot in _slots.Current)
        {
            // Rows carry no platform, so a placement name alone picks the slot; the first match
            // wins.
            if (!string.Equals(slot.Placement, placementName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // A disabled slot shows no ad on web; a blank enabled slot uses the configured fallback.
            if (!slot.Enabled)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(slot.SlotId))
            {
                // Break sends a blank enabled slot to the configured fallback instead of scanning
                // duplicate rows.
                break;
            }

            return slot.SlotId.Trim();
        }

        return _fallback.GetSlotId(placement);
    }
}
