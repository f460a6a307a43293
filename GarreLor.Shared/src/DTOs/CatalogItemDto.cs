namespace GarreLor.Shared.DTOs;

/// <summary>
/// Small catalog row (a lookup value) exposed to the frontend admin — never the
/// whole entity.
/// </summary>
public sealed record CatalogItemDto(
    int Id,
    string Code,
    string Name,
    int DisplayOrder);
