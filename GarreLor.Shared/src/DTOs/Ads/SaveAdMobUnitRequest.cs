namespace GarreLor.Shared.DTOs.Ads;

/// <summary>
/// Request payload for creating or updating an AdMob ad-unit definition via the
/// admin API.
/// </summary>
public sealed record SaveAdMobUnitRequest
{
    /// <summary>
    /// Has no Id, unlike AdMobUnitDto; strings default to empty rather than null.
    /// </summary>
    public string Platform { get; init; } = string.Empty;
    public string Placement { get; init; } = string.Empty;
    public string UnitId { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// An omitted Enabled reads as false, and an omitted SortOrder as zero.
    /// </summary>
    public bool Enabled { get; init; }
    public int SortOrder { get; init; }
}
