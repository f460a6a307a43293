namespace GarreLor.App.Shared.Services;

/// <summary>
/// The stable names the app's ads caches are known by.
/// </summary>
/// <remarks>
/// Naming them in one place means the code that waits on a cache and the code that refreshes it
/// check the same spelling.
/// </remarks>
public static class ColdCacheNames
{
    /// <summary>
    /// The house-ads cache. It is not readiness-critical.
    /// </summary>
    public const string HouseAds = "HouseAds";

    /// <summary>The ads runtime configuration cache.</summary>
    public const string AdsRuntimeConfig = "AdsRuntimeConfig";

    /// <summary>The ad-units cache, the source of banner ids.</summary>
    public const string AdMobUnits = "AdMobUnits";

    /// <summary>
    /// The caches readiness waits on: the runtime configuration and the ad units that ad requests
    /// are built from.
    /// </summary>
    internal static readonly string[] ReadinessCritical = [AdsRuntimeConfig, AdMobUnits];

    /// <summary>
    /// Whether <paramref name="name"/> is a member of <see cref="ReadinessCritical"/>, compared
    /// ordinally.
    /// </summary>
    internal static bool IsReadinessCritical(string name)
    {
        // A linear scan is fine for the two entries; the comparison is ordinal, so
        // "adsruntimeconfig" is not critical.
        foreach (var member in ReadinessCritical)
        {
            if (string.Equals(member, name, StringComparison.Ordinal)) return true;
        }
        return false;
    }
}
