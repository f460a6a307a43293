namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

public class BlgReviewDecisionDto
{
    /// <summary>
    /// ReviewedContentHash ties this decision to one exact plan, so approval of an older plan can
    /// be told apart from the current one.
    /// </summary>
    public bool Approved { get; set; }
    /// <summary>SHA of the plan the operator actually reviewed.</summary>
    public string? ReviewedContentHash { get; set; }
}

public class BlgGuardrailOverrideRequestDto
{
    /// <summary>
    /// Names the guardrail being overridden; Reason records why, for the audit trail.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}
