namespace GarreLor.App.Services;

/// <summary>
/// Hands out local-only ids, which are negative and count down, as the offline store does for new local drafts:
/// the next id lies below every id in use and below zero.
/// </summary>
internal static class LocalDraftIdAllocator
{
    public static int NextId(IEnumerable<int> idsInUse) => Math.Min(idsInUse.DefaultIfEmpty(0).Min(), 0) - 1;
}
