namespace GarreLor.Shared.DTOs;

/// <summary>
/// Order of a story listing; travels as the query-string values of
/// <see cref="StorySortOrderExtensions"/>.
/// </summary>
public enum StorySortOrder
{
    Newest,
    Trending,
    TopRated,
    Complete,
}
