namespace GarreLor.Domain.Entities;

/// <summary>
/// Per-target-kind auto-disable threshold. When the count of
/// PENDING reports for a single <see cref="Entities.Report.TargetId"/>
/// reaches <c>Threshold</c>, the visibility ref set in ReportService disables
/// the target and marks all pending rows for that target as
/// <see cref="Entities.ReportStatuses.AutoDisabled"/>.
///
/// <b>Server-internal only</b> — not exposed via any public config so a rogue
/// client can't probe the auto-disable bar to game it.
/// </summary>
public class ReportThreshold : BaseEntity
{
    /// <summary>
    /// One of ReportTargetKinds; one threshold per kind.
    /// </summary>
    public string TargetKind { get; set; } = string.Empty;
    /// <summary>
    /// Pending-report count at which the target is disabled; reaching it, not exceeding it,
    /// triggers.
    /// </summary>
    public int Threshold { get; set; }
    /// <summary>
    /// Admin who last changed the threshold.
    /// </summary>
    public string? UpdatedByUserId { get; set; }
}
