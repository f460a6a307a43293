using System.Collections.Generic;

namespace GarreLor.Ads.Abstractions;

/// <summary>
/// An audio creative. A separate shape rather than a <see cref="BannerAd"/>
/// <see cref="AdRenderKind"/> because audio is not a markup/image creative at all — it is
/// a media file plus a companion image and impression trackers.
/// </summary>
/// <param name="AudioUrl">The media file the player fetches.</param>
/// <param name="CompanionImageUrl">The companion image shown on the pre-roll card.</param>
/// <param name="ClickUrl">Where the companion links to.</param>
/// <param name="ImpressionUrls">The impression tracking URLs of the creative.</param>
/// <param name="Network">The network that served the fill.</param>
public sealed record AudioAd(
    AdPlacement Placement,
    string AudioUrl,
    string? CompanionImageUrl = null,
    string? ClickUrl = null,
    string? AltText = null,
    IReadOnlyList<string>? ImpressionUrls = null,
    string? Network = null);
