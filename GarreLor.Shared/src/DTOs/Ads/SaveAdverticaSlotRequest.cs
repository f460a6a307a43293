/*
 * Save payloads for Advertica slots and zones, each copying its DTO's fields except Id. Omitted
 * strings arrive as empty text and omitted numbers as zero.
 */
namespace GarreLor.Shared.DTOs.Ads;

public sealed record SaveAdverticaSlotRequest
{
    public string Placement { get; init; } = string.Empty;
    public string Snippet { get; init; } = string.Empty;
    public string TagName { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public int SortOrder { get; init; }
}

/// <summary>
/// Matches AdverticaZoneDto minus Id, so the two must change together.
/// </summary>
public sealed record SaveAdverticaZoneRequest
{
    public string TagName { get; init; } = string.Empty;
    public string Format { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string Snippet { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public string Description { get; init; } = string.Empty;
    public int SortOrder { get; init; }
}
