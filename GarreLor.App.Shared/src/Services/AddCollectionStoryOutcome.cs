/*
 * Outcomes of adding a story to a collection: success or why not.
 */
namespace GarreLor.App.Shared.Services;

public enum AddCollectionStoryOutcome
{
    Added,
    AlreadyInCollection,
    CollectionNotFound,
    StoryNotFound,
    Failed,
}
