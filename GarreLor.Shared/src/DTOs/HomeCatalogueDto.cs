/*
 * Holds the homepage catalogue as one list of stories plus id lists for each section, such as
 * trending, new releases and top rated. It also carries category sections, top-level categories,
 * featured authors, story counts per category id and the time it was generated. The id lists are
 * turned back into stories with the extension methods `ToStoryLookup` and `Resolve`.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Each section keeps story ids rather than story objects, so every story's data sits once in
/// Stories.
/// </summary>
public sealed record HomeCatalogueDto(
    IReadOnlyList<StoryDto> Stories,
    IReadOnlyList<int> Trending,
    IReadOnlyList<int> NewReleases,
    IReadOnlyList<int> TopRated,
    IReadOnlyList<int> CompleteStories,
    IReadOnlyList<int> Klassiker,
    IReadOnlyList<int> Foreign,
    IReadOnlyList<HomeCategorySectionDto> CategorySections,
    IReadOnlyList<CategoryDto> TopLevelCategories,
    IReadOnlyList<AuthorDto> FeaturedAuthors,
    IReadOnlyDictionary<int, int> StoryCountByCategoryId,
    DateTime GeneratedAt)
{
    /// <summary>
    /// Every collection is empty rather than null, so callers can iterate without null checks.
    /// </summary>
    public static HomeCatalogueDto Empty(DateTime generatedAt) =>
        new(
            Stories: Array.Empty<StoryDto>(),
            Trending: Array.Empty<int>(),
            NewReleases: Array.Empty<int>(),
            TopRated: Array.Empty<int>(),
            CompleteStories: Array.Empty<int>(),
            Klassiker: Array.Empty<int>(),
            Foreign: Array.Empty<int>(),
            CategorySections: Array.Empty<HomeCategorySectionDto>(),
            TopLevelCategories: Array.Empty<CategoryDto>(),
            FeaturedAuthors: Array.Empty<AuthorDto>(),
            StoryCountByCategoryId: new Dictionary<int, int>(),
            GeneratedAt: generatedAt);
}
