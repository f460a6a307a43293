namespace GarreLor.Ads.Google.Mobile;

/// <summary>The ad-request tagging and render gate that apply to one viewer.</summary>
public readonly record struct MinorAdsPosture(
    AdViewerAgeBand Band,
    bool TagForChildDirectedTreatment,
    bool TagForUnderAgeOfConsent,
    AdContentRating MaxAdContentRating,
    bool SuppressAds)
{
    /// <summary>True when the viewer is tagged neither as a child nor as under the age of consent.</summary>
    public bool PersonalizedAdsAllowed => !TagForChildDirectedTreatment && !TagForUnderAgeOfConsent;
}
