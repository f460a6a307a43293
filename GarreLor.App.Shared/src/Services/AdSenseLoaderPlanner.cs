namespace GarreLor.App.Shared.Services;

/// <summary>
/// Pure rendering gate for the AdSense <c>adsbygoogle.js</c> loader — the one
/// <c>&lt;script async src="https://pagead2.googleapis.com/pagead/js/adsbygoogle.js"
/// crossorigin="anonymous"&gt;</c> element that BOTH the per-slot
/// <see cref="GarreLor.App.Shared.Components.Ads.AdSenseSlotView"/> <c>&lt;ins&gt;</c> units AND
/// Auto-ads image inventory run against in the Blazor Server web app. The
/// decision reads no Blazor/DI/JS state, so it is unit-testable and the
/// consuming component renders the script element when it holds. Lives
/// here — not inlined in the Razor component — so the eligibility rule is
/// unit-testable.
///
/// Two independent consumers share the one loader (see the
/// <i>One loader per page</i> convention on
/// <see cref="GarreLor.App.Shared.Components.Ads.GoogleAdSlotView"/>). With the
/// surface's ads enabled and a non-empty Publisher id, the loader renders when
/// EITHER holds — an enabled no-test-mode slot OR Auto-ads on:
/// <list type="bullet">
///   <item><description>A page WITH an enabled no-test-mode slot (Library discovery's
///   container- and leaderboard-position native units) must load it even
///   while Auto-ads / Display Anchors are off.</description></item>
///   <item><description>Auto-ads with Display Anchors on and zero configured slots
///   must still load it, or there's no <c>&lt;ins&gt;</c> to fetch
///   inventory into.</description></item>
/// </list>
/// The caller passes the gate's RAW enabled input
/// (<see cref="GarreLor.App.Shared.Services.AdsProfileResult.EffectiveMobileAdsEnabled"/>
/// — the runtime master plus the surface's Data-Saver gate), deliberately not
/// test-mode-composed.
/// </summary>
public static class AdSenseLoaderPlanner
{
    /// <summary>
    /// Whether the AdSense <c>adsbygoogle.js</c> loader script should render on
    /// the current page. Ad-free surfaces (account, preferences, player, admin,
    /// auth) never host ads of any kind, so the loader is withheld outright
    /// regardless of the other inputs. Elsewhere the loader renders when the
    /// surface's ads are enabled, a Publisher ID is configured, and either
    /// (a) AdSense display is active (a slot in its
    /// <see cref="AdSenseDisplayGate.EnabledNoTestMode"/> class) or
    /// (b) Auto-ads is on. The per-slot <c>&lt;ins&gt;</c> tags and Auto-ads
    /// inventory all call the one shared <c>adsbygoogle.js</c> object, so the
    /// missing-publisher guard stops the loader from 4xx-ing.
    /// </summary>
    /// <param name="isAdFreeSurface">
    /// <c>true</c> on a surface that must never render any ad (the account /
    /// preferences / player / admin / auth pages) — forces the loader off.
    /// </param>
    /// <param name="adsEnabled">
    /// The surface's raw enabled input (<see cref="GarreLor.App.Shared.Services.AdsProfileResult.EffectiveMobileAdsEnabled"/>):
    /// the runtime consent master <em>AND</em> the surface's Data-Saver gate.
    /// Both consumers (the per-slot <c>&lt;ins&gt;</c> units and Auto-ads
    /// inventory) run on the one shared <c>adsbygoogle.js</c> object, so both
    /// arms gate here. The caller passes the RAW enabled input here, not
    /// the test-mode-composed <see cref="GarreLor.App.Shared.Services.AdsProfileResult.MobileAdsEnabled"/>.
    /// </param>
    /// <param name="adsenseDisplayActive">
    /// <c>true</c> when the settled display gate yields a real fetch,
    /// i.e. <see cref="AdSenseDisplayGate.EnabledNoTestMode"/>.
    /// </param>
    /// <param name="autoAdsEnabled">
    /// <c>true</c> when Auto-ads (Display Anchors) is on — the inventory arm.
    /// </param>
    /// <param name="publisherId">
    /// The configured <c>ca-pub-…</c> Publisher ID, or <c>null</c> when unset.
    /// Both arms require it — a null id emits an empty <c>ca-pub-</c> and
    /// 4xx-es the script.
    /// </param>
    /// <returns>
    /// <c>true</c> when the loader should render (<c>@if</c> branch wraps the
    /// <c>&lt;script async src=… &gt;</c> element).
    /// </returns>
    public static bool ShouldRenderLoader(bool isAdFreeSurface, bool adsEnabled, bool adsenseDisplayActive, bool autoAdsEnabled, string? publisherId)
    {
        // The ad-free check short-circuits before any other input, so even a fully configured
        // publisher with both arms on yields false here.
        if (isAdFreeSurface)
        {
            return false;
        }

        // Whitespace counts as missing. For example, "  " with every other input true still
        // returns false, just as null does.
        bool hasPublisher = !string.IsNullOrWhiteSpace(publisherId);
        // All three conditions must hold, with either arm enough inside the parentheses. Examples:
        // adsEnabled true, display false, auto-ads true, a set id gives true. adsEnabled false
        // gives false whatever the arms say.
        return adsEnabled && (adsenseDisplayActive || autoAdsEnabled) && hasPublisher;
    }
}
