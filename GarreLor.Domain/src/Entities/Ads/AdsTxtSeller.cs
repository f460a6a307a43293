using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Ads;

/// <summary>
/// Staff-owned ad-network registry entry — one row per ad-serving network whose seller
/// records can appear in the deployed /ads.txt and, optionally, app-ads.txt.
/// </summary>
public class AdsTxtSeller : BaseEntity
{
    /// <summary>Stable lowercase machine key (e.g. "google", "pubmatic").</summary>
    public string Network { get; set; } = string.Empty;
    /// <summary>
    /// Name shown to staff.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>Full multi-line ad-network records (one per line), rendered verbatim.</summary>
    public string Records { get; set; } = string.Empty;
    /// <summary>
    /// Only enabled sellers can appear in the deployed ads.txt.
    /// </summary>
    public bool Enabled { get; set; }
    /// <summary>
    /// Opt-in to app-ads.txt as well; it is only relevant while the seller is enabled.
    /// </summary>
    public bool IncludeInAppAdsTxt { get; set; }
    /// <summary>
    /// Order of sellers in the admin list and in the output.
    /// </summary>
    public int SortOrder { get; set; }
    public string? Notes { get; set; }
    public string? UpdatedBy { get; set; }
}
