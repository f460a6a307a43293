/*
 * Holds one ad-unit definition as an immutable record with init-only properties, and its string
 * properties start as empty strings rather than null.
 */
namespace GarreLor.Shared.DTOs.Ads;

/// <summary>
/// A single AdMob ad-unit definition.
/// </summary>
public sealed record AdMobUnitDto
{
    /// <summary>
    /// Id is the only property that SaveAdMobUnitRequest does not have.
    /// </summary>
    public int Id { get; init; }
    public string Platform { get; init; } = string.Empty;
    public string Placement { get; init; } = string.Empty;
    public string UnitId { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public int SortOrder { get; init; }
}
