namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>
/// Outcome of an <c>ISendService.StartCampaignAsync</c> call. <see cref="Started"/> false
/// means the call was a no-op — already marked Sending/Sent (idempotent retry) or state
/// moved on between the load and the mark (concurrent caller). <see cref="Reason"/>
/// carries the not-started cause for API converters to map onto 404/409.
/// </summary>
public sealed record CampaignSendAcceptedDto(int CampaignId, bool Started, string? Reason);
