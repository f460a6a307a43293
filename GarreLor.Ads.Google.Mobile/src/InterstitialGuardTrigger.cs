namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// Why the guard raised an action for an interstitial episode.
/// </summary>
public enum InterstitialGuardTrigger
{
    /// <summary>
    /// The interstitial was handed to the platform but no impression arrived inside
    /// the allowance.
    /// </summary>
    PreImpressionStall,

    /// <summary>The impression arrived and the close callback still has not, and the app is still in the foreground.</summary>
    StillPresentedAfterImpression,

    /// <summary>The post-impression hard ceiling was reached with the app in the foreground.</summary>
    PostImpressionCeiling,

    /// <summary>
    /// The host app left the foreground while the episode was still open. Breadcrumb only.
    /// </summary>
    BackgroundedWhilePresented,

    /// <summary>
    /// The host app returned to the foreground while the episode was still open — after
    /// the viewer followed the ad out, or long enough after the impression. Never
    /// dismissible once the viewer has clicked.
    /// </summary>
    ResumedWhilePresented,

    /// <summary>
    /// The host app returned within the short allowance after the episode ended.
    /// Breadcrumb only, never a report.
    /// </summary>
    ResumedSoonAfterInterstitial
}
