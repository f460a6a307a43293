namespace GarreLor.App.Shared.Services;

/// <summary>
/// Outcome of a request to reorder the stories of one collection.
/// </summary>
public enum ReorderCollectionStoriesOutcome
{
    Reordered,
    CollectionNotFound,
    IdSetMismatch,
    Failed,
}
