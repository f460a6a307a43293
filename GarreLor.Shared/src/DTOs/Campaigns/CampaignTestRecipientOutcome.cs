namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>
/// What happened to one address of a campaign test send.
/// </summary>
public enum CampaignTestRecipientOutcome
{
    Sent,
    SkippedSuppressed,
    Failed,
}
