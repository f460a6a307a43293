namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

/// <summary>Result of one publish-drift sweep. DryRun true = the decisions only (zero network).</summary>
public class BlgPublishSweepResultDto
{
    public bool DryRun { get; set; }
    /// <summary>
    /// Counts sweep items where an action was attempted; under DryRun nothing is sent, so Succeeded
    /// is not a network result then.
    /// </summary>
    public int Attempted { get; set; }
    public int Succeeded { get; set; }
    public List<BlgPublishSweepItemDto> Items { get; set; } = new();
}

public class BlgPublishSweepItemDto
{
    /// <summary>
    /// One item per article the sweep considered, including those decided as NothingToDo.
    /// </summary>
    public long ExternalId { get; set; }
    /// <summary>BLG status at sweep time.</summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>Action as decided — ReconcilePublished / ResendPublish / MarkPublicationFailed / NothingToDo.</summary>
    public string Action { get; set; } = string.Empty;
    /// <summary>Outcome as the backlog service returned it.</summary>
    public string Outcome { get; set; } = string.Empty;
    public bool Succeeded { get; set; }
    /// <summary>
    /// Free text behind the decision or failure; null when there is nothing to add.
    /// </summary>
    public string? Reason { get; set; }
}
