/*
 * Holds staff-editable ad settings for web, reader interstitials, each app platform and audio ads,
 * and its property initializers give a newly created row its starting values.
 */
using System;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Ads;

/// <summary>
/// Single-row runtime ad-network config, editable by staff without a redeploy.
/// </summary>
public class AdsRuntimeConfig : BaseEntity
{
    public string WebDisplay { get; set; } = "Google";
    public bool WebTestMode { get; set; } = true;
    public bool WebMonetagEnabled { get; set; }
    public bool WebAdverticaZonesEnabled { get; set; }
    public bool WebAutoAdsEnabled { get; set; } = true;
    /// <summary>
    /// WebDisplay, WebServiceWorkerOwner and AudioProvider are plain strings, so nothing here
    /// limits them to known values.
    /// </summary>
    public string WebServiceWorkerOwner { get; set; } = "Monetag";
    public string? WebServiceWorkerScript { get; set; }
    public bool ReaderInterstitialEnabled { get; set; } = true;
    public int ReaderInterstitialPagesBetween { get; set; } = 3;
    public bool InterstitialPostImpressionDismissEnabled { get; set; } = true;
    public int InterstitialPostImpressionCeilingSeconds { get; set; } = 75;
    /// <summary>
    /// Like WebTestMode, all four platform test-mode flags start true, so a new row runs in test
    /// mode until staff switch each one off.
    /// </summary>
    public bool AndroidTestMode { get; set; } = true;
    public bool IosTestMode { get; set; } = true;
    public bool MacTestMode { get; set; } = true;
    public bool WindowsTestMode { get; set; } = true;
    public string MobileAdMobAndroidAppId { get; set; } = "ca-app-pub-0000000000000000~0000000000";
    public string MobileAdMobIosAppId { get; set; } = "ca-app-pub-0000000000000000~1111111111";
    public string AudioProvider { get; set; } = "Samples";
    public string? AudioVastTagUrl { get; set; }
    public int ChapterOneProsePageCount { get; set; } = 2;
    public string? UpdatedBy { get; set; }
}
