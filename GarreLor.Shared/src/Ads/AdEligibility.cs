namespace GarreLor.Shared.Ads;

/// <summary>
/// Which pages count as replicated content (imported stories, public-domain reproductions):
/// such pages carry no ads and, unless imported stories are indexable, no index.
/// </summary>
public static class AdEligibility
{
    /// <summary>A story imported from another source or reproducing a public-domain work.</summary>
    public static bool IsReplicatedContent(string? importSource, bool isPublicDomainReproduction) =>
        isPublicDomainReproduction || !string.IsNullOrWhiteSpace(importSource);

    /// <summary>
    /// An author page is kept out of the index when it has no published works, or when all of its
    /// works are imported and imported stories are not indexable.
    /// </summary>
    public static bool ShouldNoIndexAuthor(bool allWorksImported, bool importedStoriesIndexable, bool hasNoPublishedWorks) =>
        hasNoPublishedWorks || (allWorksImported && !importedStoriesIndexable);

    /// <summary>
    /// A category whose subtree holds no discoverable story; a count that is not populated (null)
    /// never counts as empty.
    /// </summary>
    public static bool IsCategorySubtreeEmpty(int? discoverableStoryCount) =>
        discoverableStoryCount is <= 0;

    /// <summary>
    /// A story's ads run when the story allows them and it is not replicated content, or when
    /// replicated content is monetized.
    /// </summary>
    public static bool ShouldServeStoryAds(bool adsEnabled, string? importSource, bool isPublicDomainReproduction, bool importedStoriesMonetized) =>
        adsEnabled && (importedStoriesMonetized || !IsReplicatedContent(importSource, isPublicDomainReproduction));

    /// <summary>
    /// The story page's robots directive: "noindex,follow" behind the age gate, for thin content,
    /// and for replicated content while imported stories are not indexable; null (indexable) otherwise.
    /// </summary>
    public static string? ComposeStoryRobotsDirective(bool ageGated, string? importSource, bool isPublicDomainReproduction, bool importedStoriesIndexable, bool isThinContent) =>
        ageGated || isThinContent || (!importedStoriesIndexable && IsReplicatedContent(importSource, isPublicDomainReproduction))
            ? "noindex,follow"
            : null;

    /// <summary>
    /// A category page's robots directive in the current language: "noindex,follow" when its
    /// subtree holds no discoverable story, when it is thin, or when every discoverable story is
    /// imported while imported stories are not indexable; null (indexable) otherwise.
    /// </summary>
    public static string? CategoryRobotsDirectiveForLanguage(int? discoverableStoryCount, int? discoverableImportedStoryCount, bool importedStoriesIndexable, bool isThin) =>
        IsCategorySubtreeEmpty(discoverableStoryCount)
        || isThin
        || (!importedStoriesIndexable && discoverableStoryCount is > 0 && discoverableImportedStoryCount >= discoverableStoryCount)
            ? "noindex,follow"
            : null;
}
