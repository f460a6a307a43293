namespace GarreLor.Shared.DTOs.Ads;

/// <summary>
/// Patch body for <c>PATCH /api/admin/ads/settings</c>. Omitted properties do not change the row;
/// present properties (including empty string) are applied as a full string replacement for text columns.
/// </summary>
public sealed record SaveAdsRuntimeConfigRequest
{
    /// <summary>
    /// Null means "leave unchanged", while an empty string replaces the stored text with empty.
    /// </summary>
    public string? WebDisplay { get; init; }

    /// <summary>
    /// Nullable so an omitted toggle is told apart from an explicit false.
    /// </summary>
    public bool? WebTestMode { get; init; }

    public bool? WebMonetagEnabled { get; init; }

    public bool? WebAdverticaZonesEnabled { get; init; }

    /// <summary>Matches <see cref="AdsRuntimeConfigDto.WebServiceWorkerOwner"/> for security-center / document-head alignment.</summary>
    public string? WebServiceWorkerOwner { get; init; }

    public string? WebServiceWorkerScript { get; init; }

    /// <summary>Persisted as <c>web_auto_ads_enabled</c> (Auto ads toggle in admin web).</summary>
    public bool? WebAutoAdsEnabled { get; init; }

    public bool? ReaderInterstitialEnabled { get; init; }

    /// <summary>Valid live range 1–10. When present, the Patch endpoint drops values outside that range (same as web).</summary>
    public int? ReaderInterstitialPagesBetween { get; init; }

    public bool? InterstitialPostImpressionDismissEnabled { get; init; }

    /// <summary>Valid range 15–90. Out-of-range value drops the patch (no row write).</summary>
    public int? InterstitialPostImpressionCeilingSeconds { get; init; }

    /// <summary>Valid range 1–10. Out-of-range value drops the patch (no row write).</summary>
    public int? ChapterOneProsePageCount { get; init; }

    public bool? AndroidTestMode { get; init; }

    public bool? IosTestMode { get; init; }

    public bool? MacTestMode { get; init; }

    public bool? WindowsTestMode { get; init; }

    /// <summary>
    /// Null cannot clear a stored App ID, because null always means omitted; send an empty string
    /// to blank it.
    /// </summary>
    public string? MobileAdMobAndroidAppId { get; init; }

    public string? MobileAdMobIosAppId { get; init; }

    public string? AudioProvider { get; init; }

    /// <summary>
    /// Same rule as the other text fields: only a present value, including empty, overwrites the
    /// stored URL.
    /// </summary>
    public string? AudioVastTagUrl { get; init; }
}
