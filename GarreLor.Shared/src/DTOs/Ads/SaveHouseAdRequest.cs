/*
 * Save payload for a house-ad creative, copying HouseAdDto's fields except Id, plus a per-ad
 * statistics record. Strings default to empty rather than null, so an omitted field arrives as
 * empty text.
 */
namespace GarreLor.Shared.DTOs.Ads;

public sealed record SaveHouseAdRequest
{
    public string Brand { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string TargetUrl { get; init; } = string.Empty;
    public string LogoUrl { get; init; } = string.Empty;
    public string Headline { get; init; } = string.Empty;
    public string SubHeadline { get; init; } = string.Empty;
    public string CallToAction { get; init; } = string.Empty;
    /// <summary>
    /// The colour fields are plain strings; nothing in this record checks their format.
    /// </summary>
    public string GradientStart { get; init; } = string.Empty;
    public string GradientEnd { get; init; } = string.Empty;
    public string AccentColor { get; init; } = string.Empty;
    public string TextColor { get; init; } = string.Empty;
    public string CtaBackground { get; init; } = string.Empty;
    public string CtaTextColor { get; init; } = string.Empty;
    /// <summary>
    /// Leave this null to save a creative for every language, as HouseAdDto does.
    /// </summary>
    public string? Language { get; init; }
    public bool Enabled { get; init; }
    public int Weight { get; init; }
    public int SortOrder { get; init; }
}

/// <summary>
/// Impressions and clicks of one house ad over the selected window. ClickThroughRate is null
/// when the ad had no impressions.
/// </summary>
public sealed record HouseAdStatsDto
{
    /// <summary>
    /// Names the ad by Brand and DisplayName only, with no Id.
    /// </summary>
    public string Brand { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    /// <summary>
    /// Impressions and Clicks are longs, so large counts do not overflow an int.
    /// </summary>
    public long Impressions { get; init; }
    public long Clicks { get; init; }
    public double? ClickThroughRate { get; init; }
}
