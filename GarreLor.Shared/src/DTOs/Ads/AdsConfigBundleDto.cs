/*
 * Immutable records carry ad configuration: one bundle groups runtime settings, slot, zone and
 * house-ad lists and a snapshot time, and a save request mirrors the slot record without its Id.
 */
namespace GarreLor.Shared.DTOs.Ads;

public sealed record AdsConfigBundleDto
{
    public AdsRuntimeConfigDto RuntimeConfig { get; init; } = new();
    /// <summary>
    /// The lists default to empty arrays rather than null, so a bundle built without them can be
    /// enumerated directly.
    /// </summary>
    public IReadOnlyList<AdverticaSlotDto> AdverticaSlots { get; init; } = Array.Empty<AdverticaSlotDto>();
    public IReadOnlyList<AdverticaZoneDto> AdverticaZones { get; init; } = Array.Empty<AdverticaZoneDto>();
    public IReadOnlyList<MonetagZoneDto> MonetagZones { get; init; } = Array.Empty<MonetagZoneDto>();
    public IReadOnlyList<AdSenseSlotDto> AdSenseSlots { get; init; } = Array.Empty<AdSenseSlotDto>();
    public IReadOnlyList<HouseAdDto> HouseAds { get; init; } = Array.Empty<HouseAdDto>();
    /// <summary>
    /// Left unset, this holds DateTime's default value, DateTime.MinValue.
    /// </summary>
    public DateTime SnapshotAt { get; init; }
}

public sealed record AdSenseSlotDto
{
    public int Id { get; init; }
    public string Placement { get; init; } = string.Empty;
    public string SlotId { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public int SortOrder { get; init; }
}

public sealed record SaveAdSenseSlotRequest
{
    public string Placement { get; init; } = string.Empty;
    public string SlotId { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public int SortOrder { get; init; }
}
