/*
 * Carries one guard decision: the trigger that fired, whether to dismiss, report or leave a
 * breadcrumb, the episode and unit it concerns, and tags and timings to attach.
 */
using System.Collections.Generic;

namespace GarreLor.Ads.Google.Mobile;

public sealed record InterstitialGuardAction(
    InterstitialGuardTrigger Trigger,
    bool Dismiss,
    bool Report,
    bool Breadcrumb,
    long EpisodeId,
    string UnitId,
    IReadOnlyDictionary<string, string> Tags,
    IReadOnlyDictionary<string, string> Timings)
{
    /// <summary>
    /// Each known trigger maps to fixed text. Any other enum value falls back to the prefix plus
    /// the value's ToString, which is its name or its number if it is undefined.
    /// </summary>
    public string Message => Trigger switch
    {
        InterstitialGuardTrigger.PreImpressionStall => "AdMob interstitial stalled before rendering — force-dismissed",
        InterstitialGuardTrigger.StillPresentedAfterImpression =>
            "AdMob interstitial still presented long after its impression",
        InterstitialGuardTrigger.PostImpressionCeiling => "AdMob interstitial hit the post-impression ceiling",
        InterstitialGuardTrigger.BackgroundedWhilePresented =>
            "App backgrounded while an AdMob interstitial was presented",
        InterstitialGuardTrigger.ResumedWhilePresented =>
            "App resumed with an AdMob interstitial still presented",
        InterstitialGuardTrigger.ResumedSoonAfterInterstitial =>
            "App resumed shortly after an AdMob interstitial",
        _ => "AdMob interstitial guard: " + Trigger,
    };
}
