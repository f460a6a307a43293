/*
 * Save payload for a Monetag zone: MonetagZoneDto's fields except Id, with strings defaulting to
 * empty.
 */
namespace GarreLor.Shared.DTOs.Ads;

public sealed record SaveMonetagZoneRequest
{
    public string ZoneId { get; init; } = string.Empty;
    public string TagName { get; init; } = string.Empty;
    public string Format { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string Snippet { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public string Description { get; init; } = string.Empty;
    public int SortOrder { get; init; }
}
