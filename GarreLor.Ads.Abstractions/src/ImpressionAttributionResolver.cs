using Microsoft.Extensions.Logging;

namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Turns an emitter's placement and story id into the attribution fields of an <see cref="ImpressionPayload"/>,
/// so every network attributes its impressions by the same rule (<see cref="AdPlacementAttribution"/>).
/// </summary>
public static class ImpressionAttributionResolver
{
    /// <summary>
    /// Resolves the story an impression is reported against and whether its placement is in a story's context.
    /// Returns <see langword="false"/> — and the impression is not reported — for a placement that is no
    /// <see cref="AdPlacement"/> value, since nothing can be attributed to it.
    /// </summary>
    /// <param name="logger">Receives a warning for an unknown placement or a lost story attribution.</param>
    /// <param name="network">The reporting network, named in the log.</param>
    /// <param name="placement">Where the ad was displayed.</param>
    /// <param name="storyId">The emitter's story id; zero or less when it had none.</param>
    /// <param name="resolvedStoryId">The story to report, or <see langword="null"/> when the impression belongs to none.</param>
    /// <param name="hasStoryContext">Whether the placement renders in a story's context.</param>
    public static bool TryResolve(
        ILogger logger,
        string network,
        AdPlacement placement,
        int storyId,
        out int? resolvedStoryId,
        out bool hasStoryContext)
    {
        if (!Enum.IsDefined(placement))
        {
            logger.LogWarning(
                "{Network}: impression for unknown placement {Placement} — not reported.",
                network, (int)placement);
            resolvedStoryId = null;
            hasStoryContext = false;
            return false;
        }

        var attribution = AdPlacementAttribution.Resolve(placement, storyId);
        hasStoryContext = attribution != ImpressionAttribution.PlatformInventory;
        resolvedStoryId = attribution == ImpressionAttribution.Story ? storyId : null;

        if (attribution == ImpressionAttribution.MissingStoryAttribution)
        {
            logger.LogWarning(
                "{Network}: impression on story placement {Placement} carried no story id (got {StoryId}) — reported as missing story attribution.",
                network, placement, storyId);
        }

        return true;
    }
}
