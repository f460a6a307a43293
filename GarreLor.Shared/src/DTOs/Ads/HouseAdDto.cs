namespace GarreLor.Shared.DTOs.Ads;

/// <summary>
/// One house-ad creative: brand, copy, colours and its rotation weight. Language is null for a
/// creative shown in every language.
/// </summary>
public sealed record HouseAdDto
{
    public int Id { get; init; }
    public string Brand { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string TargetUrl { get; init; } = string.Empty;
    public string LogoUrl { get; init; } = string.Empty;
    public string Headline { get; init; } = string.Empty;
    public string SubHeadline { get; init; } = string.Empty;
    public string CallToAction { get; init; } = string.Empty;
    public string GradientStart { get; init; } = string.Empty;
    public string GradientEnd { get; init; } = string.Empty;
    public string AccentColor { get; init; } = string.Empty;
    public string TextColor { get; init; } = string.Empty;
    public string CtaBackground { get; init; } = string.Empty;
    public string CtaTextColor { get; init; } = string.Empty;
    public string? Language { get; init; }
    public bool Enabled { get; init; }
    public int Weight { get; init; }
    public int SortOrder { get; init; }
}
