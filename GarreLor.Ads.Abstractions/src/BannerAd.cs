namespace GarreLor.Ads.Abstractions;

/// <summary>
/// A banner slot's currently-served creative. Network-agnostic, so a slot component
/// never has to know which network served it.
/// </summary>
/// <param name="ImageUrl">Banner image; <see langword="null"/> for a markup creative.</param>
/// <param name="ClickUrl">The tracked click destination; <see langword="null"/> if the creative has no landing page.</param>
/// <param name="Html">Creative markup; <see langword="null"/> for a plain image creative.</param>
public sealed record BannerAd(
    AdPlacement Placement,
    AdSize Size,
    AdRenderKind Kind,
    string? ImageUrl = null,
    string? ClickUrl = null,
    string? AltText = null,
    string? Html = null);
