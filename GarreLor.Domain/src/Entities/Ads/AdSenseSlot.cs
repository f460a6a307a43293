using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Ads;

/// <summary>
/// Staff-owned Google AdSense slot registry — one row per slot that staff
/// can enable/disable from the Ads admin page.
/// </summary>
public class AdSenseSlot : BaseEntity
{
    /// <summary>
    /// Placement key for the page position this slot serves.
    /// </summary>
    public string Placement { get; set; } = string.Empty;
    public string SlotId { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Staff toggle; SortOrder orders slots in the admin list.
    /// </summary>
    public bool Enabled { get; set; }
    public int SortOrder { get; set; }
    public string? UpdatedBy { get; set; }
}
