namespace GarreLor.Shared.DTOs.Ads;

/// <summary>
/// Effective ad globals (<c>web_display</c>, test toggles, mobile App IDs, web Monetag/Adsera,
/// interstitial cadence, chapter-one prose count, audio provider) for anonymous reads. <see cref="AdsRuntimeConfigDto.SnapshotAt"/> is when the backend
/// built this payload; safe to forward to clients as a telemetry field.
/// </summary>
public sealed record AdsRuntimeConfigDto
{
    /// <summary>
    /// Defaults in this record apply whenever a field is left unset, so a snapshot built from a
    /// partial source still carries usable values.
    /// </summary>
    public string WebDisplay { get; init; } = "Samples";

    public bool WebTestMode { get; init; }

    public bool WebMonetagEnabled { get; init; }

    public bool WebAdverticaZonesEnabled { get; init; }

    public string WebServiceWorkerOwner { get; init; } = "Monetag";

    /// <summary>
    /// Empty string, not null, so clients can read it without a null check.
    /// </summary>
    public string WebServiceWorkerScript { get; init; } = "";

    /// <summary>Matches web <c>WebAutoAdsEnabled</c> ("Auto ads" toggle).</summary>
    public bool WebAutoAdsEnabled { get; init; }

    public bool ReaderInterstitialEnabled { get; init; } = true;

    /// <summary>
    /// Defaults to 3 pages between reader interstitials; a value of 0 here would not fall back like
    /// ChapterOneProsePageCount does.
    /// </summary>
    public int ReaderInterstitialPagesBetween { get; init; } = 3;

    public bool InterstitialPostImpressionDismissEnabled { get; init; } = true;

    /// <summary>
    /// Default 75 seconds sits inside the 15–90 range the save request accepts.
    /// </summary>
    public int InterstitialPostImpressionCeilingSeconds { get; init; } = 75;

    /// <summary>
    /// Chapter-1 surface prose cap (1–10). <c>0</c> client is outside the valid range and is treated as
    /// <c>2</c> (<c>ChapterOneInterstitialGate.DefaultProseMaxPages</c>) for back-compat.
    /// </summary>
    public int ChapterOneProsePageCount { get; init; } = 2;

    public bool AndroidTestMode { get; init; }

    public bool IosTestMode { get; init; }

    public bool MacTestMode { get; init; }

    public bool WindowsTestMode { get; init; }

    /// <summary>
    /// Null when no App ID is configured; unlike the web strings, these have no default.
    /// </summary>
    public string? MobileAdMobAndroidAppId { get; init; }

    public string? MobileAdMobIosAppId { get; init; }

    /// <summary>Samples | VAST; aligned with audio chapter banners and AudioAdsSettings.</summary>
    public string AudioProvider { get; init; } = "Samples";

    public string? AudioVastTagUrl { get; init; }

    /// <summary>UTC time this snapshot was built; for clients that cache the blob.</summary>
    public DateTime SnapshotAt { get; init; }
}
