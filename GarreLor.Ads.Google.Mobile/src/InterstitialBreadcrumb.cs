namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// One recoverable failure on the mobile interstitial serve path, recorded as a breadcrumb under
/// <see cref="Category"/> with its <see cref="Message"/>, a warning flag and extra <see cref="Data"/> key/value pairs.
/// </summary>
public sealed record InterstitialBreadcrumb(
    string Message,
    bool IsWarning,
    IReadOnlyDictionary<string, string> Data)
{
    /// <summary>App-breadcrumb category.</summary>
    public const string Category = "ads.interstitial";
}
