using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// The platform half of the AdMob provider. Extends <see cref="IMobileDisplayBridge"/>
/// with the AdMob-specific initialization, request tagging and paid-event reporting.
/// </summary>
public interface IAdMobBridge : IMobileDisplayBridge
{
    /// <summary>
    /// Initializes the SDK with the app ids for each platform.
    /// </summary>
    Task<bool> InitializeAsync(string androidAppId, string iosAppId, CancellationToken ct = default);

    /// <summary>
    /// Applies the viewer's ad-request tagging posture to the SDK.
    /// </summary>
    void ApplyMinorAdsPosture(MinorAdsPosture posture);

    /// <summary>
    /// Raised for each AdMob paid event, reported as a mobile impression.
    /// </summary>
    event EventHandler<MobileImpressionEventArgs>? ImpressionReported;
}
