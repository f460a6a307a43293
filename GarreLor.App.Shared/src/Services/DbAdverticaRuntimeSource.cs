using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Advertica.Web;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The admin board's Advertica slot editor (/management/ads), handed to <see cref="AdverticaAdService"/>.
/// The provider is synchronous, so it reads the snapshot the shared cache holds; no matching placement,
/// a disabled slot or a blank snippet yields no markup. See <see cref="DbAdMobRuntimeSource"/> /
/// <see cref="DbAdSenseRuntimeSource"/> for the siblings.
/// </summary>
public sealed class DbAdverticaRuntimeSource : IAdverticaRuntimeSource
{
    private readonly IAdverticaSlotState _slots;

    public DbAdverticaRuntimeSource(IAdverticaSlotState slots) => _slots = slots;

    public bool HasLiveSnapshot => _slots.HasLiveSnapshot;

    /// <summary>
    /// There is no options fallback here: an unloaded cache (empty Current) or no match both give
    /// null, so callers check HasLiveSnapshot to tell them apart.
    /// </summary>
    public string? GetTag(AdPlacement placement)
    {
        // Rows are keyed by the enum member name.
        var placementName = placement.ToString();
        foreach (var slot in _slots.Current)
        {
            if (!string.Equals(slot.Placement, placementName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // A disabled or blank slot means "this placement shows no Advertica ad".
            if (!slot.Enabled)
            {
                return null;
            }

            // Only the first matching row counts, even if a later duplicate has a snippet.
            return string.IsNullOrWhiteSpace(slot.Snippet) ? null : slot.Snippet.Trim();
        }

        return null;
    }
}
