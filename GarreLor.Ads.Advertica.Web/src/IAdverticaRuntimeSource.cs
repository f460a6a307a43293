namespace GarreLor.Ads.Advertica.Web;

using GarreLor.Ads.Abstractions;

/// <summary>
/// The runtime source of Advertica's operator tags for the current page.
/// </summary>
public interface IAdverticaRuntimeSource
{
    /// <summary>
    /// Whether a live snapshot of the page's ad configuration is present. Diagnostics only —
    /// never consulted for emission.
    /// </summary>
    bool HasLiveSnapshot { get; }

    /// <summary>
    /// The operator tag declared for the placement, or null when none is declared.
    /// </summary>
    string? GetTag(AdPlacement placement);
}
