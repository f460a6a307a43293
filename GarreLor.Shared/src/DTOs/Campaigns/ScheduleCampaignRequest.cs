/*
 * Carries a single DateTime for scheduling; the record itself does no validation.
 */
namespace GarreLor.Shared.DTOs.Campaigns;

public sealed record ScheduleCampaignRequest(DateTime ScheduledAt);
