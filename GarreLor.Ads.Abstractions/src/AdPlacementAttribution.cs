namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Decides whether an impression belongs to a story.
///
/// <para />
/// A platform-inventory placement has no <c>storyId</c> by definition, and a
/// story-attributable placement without one is recorded as
/// <see cref="ImpressionAttribution.MissingStoryAttribution"/> rather than being
/// attributed to a story it could not name.
/// </summary>
public static class AdPlacementAttribution
{
    /// <summary>
    /// <see langword="true"/> for a placement that renders on a story's own page, so an
    /// impression there can be attributed to the story. Everything else is platform
    /// inventory.
    /// </summary>
    public static bool IsStoryAttributable(AdPlacement placement) => placement switch
    {
        AdPlacement.StoryDetail or
        AdPlacement.ReaderInterstitial or
        AdPlacement.AudioInterstitial or
        AdPlacement.ReaderSidebarLeft or
        AdPlacement.ReaderSidebarRight => true,
        AdPlacement.HomeTop or
        AdPlacement.HomeBetweenSections or
        AdPlacement.HomeAfterNewReleases or
        AdPlacement.HomeInCategoriesLoop or
        AdPlacement.HomeAfterComplete or
        AdPlacement.HomeAfterForeign or
        AdPlacement.CategoryTop or
        AdPlacement.CategoryInGrid or
        AdPlacement.SearchResultsBottom or
        AdPlacement.AuthorsInList or
        AdPlacement.MyStoriesTop or
        AdPlacement.HelpFeaturedBottom => false,
        _ => true, // A placement added later defaults to attributable until classified above.
    };

    /// <summary>
    /// Resolves to what an impression is actually recorded against: a platform-inventory
    /// placement, a story, or — for a story-attributable placement with no story —
    /// <see cref="ImpressionAttribution.MissingStoryAttribution"/>.
    /// </summary>
    public static ImpressionAttribution Resolve(AdPlacement placement, int storyId)
    {
        // Platform inventory is checked first, so a platform placement is never reported as
        // missing attribution, even when it has no story id.
        if (!IsStoryAttributable(placement))
            return ImpressionAttribution.PlatformInventory;

        // Any story id of zero or less counts as absent. For example, Resolve(StoryDetail, 0)
        // gives MissingStoryAttribution, while Resolve(HomeTop, 0) gives PlatformInventory.
        return storyId <= 0
            ? ImpressionAttribution.MissingStoryAttribution
            : ImpressionAttribution.Story;
    }
}
