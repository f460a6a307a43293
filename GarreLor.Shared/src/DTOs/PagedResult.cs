/*
 * Holds one page of items with its paging counts and derives navigation from them.
 */
namespace GarreLor.Shared.DTOs;

public record PagedResult<T>(
    IReadOnlyList<T> Items,
    int Page,
    int PageSize,
    int TotalCount)
{
    /// <summary>
    /// An empty result still counts as one page; 45 items at 20 per page give 3.
    /// </summary>
    public int TotalPages => TotalCount > 0
        ? (int)Math.Ceiling(TotalCount / (double)PageSize)
        : 1;

    public bool HasNext => Page < TotalPages;
    public bool HasPrevious => Page > 1;
}
