namespace GarreLor.Shared.DTOs;

/// <summary>
/// Simple offset+limit paginated result.
/// </summary>
public sealed record OffsetPagedResult<T>(
    IReadOnlyList<T> Items,
    int Offset,
    int Limit,
    int TotalCount)
{
    /// <summary>Whether more items exist beyond this page.</summary>
    public bool HasMore => Offset + Items.Count < TotalCount;

    /// <summary>Offset to pass to the next request to paginate forward.</summary>
    public int? NextOffset => HasMore ? Offset + Items.Count : null;
}
