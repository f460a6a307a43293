namespace GarreLor.Shared.DTOs.Ads;

/// <summary>
/// One Advertica slot: the snippet served for a placement.
/// </summary>
public sealed record AdverticaSlotDto
{
    public int Id { get; init; }
    public string Placement { get; init; } = string.Empty;
    public string Snippet { get; init; } = string.Empty;
    public string TagName { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public int SortOrder { get; init; }
}
