namespace GarreLor.Shared.DTOs.Ads;

/// <summary>
/// One Advertica zone as the admin ads page edits it and the planner injects it.
/// </summary>
public sealed record AdverticaZoneDto
{
    public int Id { get; init; }
    public string TagName { get; init; } = string.Empty;
    public string Format { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string Snippet { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public string Description { get; init; } = string.Empty;
    public int SortOrder { get; init; }
}
