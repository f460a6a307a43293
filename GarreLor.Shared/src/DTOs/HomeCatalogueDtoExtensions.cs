/*
 * Turns a catalogue's id lists back into stories: `ToStoryLookup` indexes Stories by Id once, and
 * `Resolve` maps each id list through that index.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarreLor.Shared.DTOs;

public static class HomeCatalogueDtoExtensions
{
    public static Dictionary<int, StoryDto> ToStoryLookup(this HomeCatalogueDto catalogue)
    {
        var lookup = new Dictionary<int, StoryDto>(catalogue.Stories.Count);
        foreach (var dto in catalogue.Stories)
        {
            // The indexer is used instead of Add, so a duplicate Id keeps the last story rather
            // than throwing.
            lookup[dto.Id] = dto;
        }

        return lookup;
    }

    public static List<StoryDto> Resolve(this IReadOnlyList<int> storyIds, IReadOnlyDictionary<int, StoryDto> lookup)
    {
        var result = new List<StoryDto>(storyIds.Count);
        foreach (var id in storyIds)
        {
            // Unknown ids are skipped and order is kept: ids [3, 9, 5] with no story 9 give
            // stories 3 and 5.
            if (lookup.TryGetValue(id, out var story))
            {
                result.Add(story);
            }
        }

        return result;
    }
}
