namespace GarreLor.Ads.Abstractions;

/// <summary>
/// One impression on its way to revenue-share settlement. The receiving end records every impression it accepts and
/// settles it by its <see cref="Attribution"/>: only <see cref="ImpressionAttribution.Story"/> earns the story's author a share.
/// </summary>
/// <param name="StoryId">The story the impression is attributed to; <see langword="null"/> when it belongs to no story.</param>
/// <param name="Network">The ad network that served the impression.</param>
/// <param name="Placement">Where the ad was displayed.</param>
/// <param name="RawNetworkPayload">The network's own impression data (JSON), passed through unread.</param>
/// <param name="RevenueMicros">The paid value in EUR micros; <see langword="null"/> when the network reported none in EUR.</param>
/// <param name="OriginalCurrencyCode">The ISO currency code of a paid value the network reported in another currency.</param>
/// <param name="OriginalRevenueMicros">The paid value in <paramref name="OriginalCurrencyCode"/> micros.</param>
/// <param name="ExternalImpressionId">The key minted at impression time, so a report sent twice is recorded once.</param>
/// <param name="HasStoryContext">
/// <see langword="true"/> when the placement renders in a story's context, so a missing <paramref name="StoryId"/>
/// is a lost attribution rather than platform inventory.
/// </param>
public sealed record ImpressionPayload(
    int? StoryId,
    string Network,
    AdPlacement Placement,
    string? RawNetworkPayload = null,
    long? RevenueMicros = null,
    string? OriginalCurrencyCode = null,
    long? OriginalRevenueMicros = null,
    Guid? ExternalImpressionId = null,
    bool HasStoryContext = false)
{
    /// <summary>
    /// What the impression is recorded against: a story, platform inventory, or — for a placement in a story's
    /// context that lost its story id — <see cref="ImpressionAttribution.MissingStoryAttribution"/>.
    /// </summary>
    public ImpressionAttribution Attribution =>
        StoryId is not null ? ImpressionAttribution.Story
        : HasStoryContext ? ImpressionAttribution.MissingStoryAttribution
        : ImpressionAttribution.PlatformInventory;
}
