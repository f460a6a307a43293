/*
 * Holds a campaign's editable fields as non-nullable strings in one immutable record.
 */
namespace GarreLor.Shared.DTOs.Campaigns;

public sealed record SaveCampaignRequest(
    string Name,
    string Subject,
    string PreheaderText,
    string FromSender,
    string ContentLanguage,
    string ContentJson,
    string AudienceJson);
