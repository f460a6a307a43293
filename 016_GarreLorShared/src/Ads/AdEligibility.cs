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
}
