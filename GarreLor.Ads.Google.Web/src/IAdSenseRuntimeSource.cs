using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Web;

/// <summary>
/// Lets a host supply slot ids and test mode per request instead of fixed configuration.
/// </summary>
public interface IAdSenseRuntimeSource
{
    /// <summary>
    /// The effective slot id for a placement, including any runtime override. Null when no
    /// slot is configured for the placement, signalling no ad.
    /// </summary>
    string? GetSlotId(AdPlacement placement);

    /// <summary>
    /// The effective adtest state, resolved per load. Null means no runtime override — the
    /// registered <c>IOptions</c> value wins.
    /// </summary>
    bool? TestModeOverride { get; }
}
