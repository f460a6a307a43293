using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// Host-supplied runtime state: which ad unit to use per platform and placement, and
/// whether test units should be used. A null return means the host supplies no value.
/// </summary>
public interface IAdMobRuntimeSource
{
    /// <summary>
    /// A null unit id means the host has no unit for that platform and placement.
    /// </summary>
    string? GetUnitId(string platform, AdPlacement placement);

    /// <summary>
    /// A host-owned override for using test ad units on <paramref name="platform"/>; null
    /// means no override.
    /// </summary>
    bool? GetUseTestUnitsOverride(string platform);
}
