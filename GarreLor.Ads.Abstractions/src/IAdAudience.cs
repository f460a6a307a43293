namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Decides whether advertisements should be shown to the current audience — the single place that makes the paid-ad-free decision, so it is not duplicated across every site that loads ads.
/// Every web client injects this and checks <c>ShouldShowAds</c> before requesting ad network scripts.
/// </summary>
public interface IAdAudience
{
    /// <summary>True when ads should be shown to the current audience; false for a paying subscriber.</summary>
    bool ShouldShowAds { get; }
}
