namespace GarreLor.Ads.House.Web;

/// <summary>
/// One house creative, as the serving side reads it: branding, copy, colors,
/// an optional language and the weight and sort order used for rotation.
/// </summary>
public sealed record HouseCreative(
    int Id,
    string Brand,
    string DisplayName,
    string TargetUrl,
    string LogoUrl,
    string Headline,
    string SubHeadline,
    string CallToAction,
    string GradientStart,
    string GradientEnd,
    string AccentColor,
    string TextColor,
    string CtaBackground,
    string CtaTextColor,
    string? Language,
    int Weight,
    int SortOrder);
