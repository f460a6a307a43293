/*
 * Records when a prompt was sent, with a nullable campaign id and a campaign name.
 */
using System;

namespace GarreLor.Shared.DTOs
{
    public sealed record PersonalDataPromptSendDto(
        DateTime SentUtc,
        int? CampaignId,
        string CampaignName);
}
