namespace GarreLor.Ads.Advertica.Web;

using GarreLor.Ads.Abstractions;

/// <summary>Default no-op registration: generates no fill.</summary>
internal sealed class NullAdverticaRuntimeSource : IAdverticaRuntimeSource
{
    /// <summary>
    /// Always false, so no-fill logs show that no live snapshot exists.
    /// </summary>
    public bool HasLiveSnapshot => false;

    /// <summary>
    /// Null for every placement, so each banner request yields no fill.
    /// </summary>
    public string? GetTag(AdPlacement placement) => null;
}
