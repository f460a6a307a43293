namespace GarreLor.Ads.Abstractions;

/// <summary>
/// An interstitial's currently-served creative. Unlike a banner this is effectively a
/// modal: the surface shows it, and the reader either dismisses it or lets it run out.
/// </summary>
/// <param name="Kind">
/// <see cref="AdRenderKind.Placeholder"/> for a native full-screen interstitial, which
/// carries no creative of its own.
/// </param>
/// <param name="SkipAfterSeconds">
/// How long the reader must wait before the skip control appears.
/// </param>
public sealed record InterstitialAd(
    AdPlacement Placement,
    AdRenderKind Kind,
    string? ImageUrl = null,
    string? ClickUrl = null,
    string? AltText = null,
    string? Html = null,
    int SkipAfterSeconds = 5)
{
    /// <summary>
    /// A native full-screen interstitial carries no creative of its own and no reader skip.
    /// </summary>
    public static InterstitialAd NativeFullScreenHandOff(AdPlacement placement) =>
        new(placement, AdRenderKind.Placeholder, SkipAfterSeconds: 0);

    /// <summary>
    /// <see langword="true"/> for a native full-screen interstitial (no reader skip).
    /// </summary>
    public bool IsNativeFullScreenHandOff =>
        Kind == AdRenderKind.Placeholder && SkipAfterSeconds <= 0;
}
