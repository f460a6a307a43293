/*
 * Immutable records carry campaign data: saved audience segments, preview requests and the
 * rendered HTML they return, uploaded image URLs, and test sends with their outcomes per address.
 */
using System.Text.Json;

namespace GarreLor.Shared.DTOs.Campaigns;

public sealed record CampaignSegmentDto(
    int Id,
    string Name,
    string? Description,
    string AudienceJson,
    DateTime CreatedAt);

/// <summary>
/// Carries only Name, Description and AudienceJson, leaving Id and CreatedAt to the segment DTO.
/// </summary>
public sealed record SaveCampaignSegmentRequest(
    string Name,
    string? Description,
    string AudienceJson);

public sealed record CampaignPreviewRequest(
    string? Subject,
    string? PreheaderText,
    string? FromSender,
    string? ContentLanguage,
    string ContentJson);

public sealed record CampaignPreviewDto(string Html);

public sealed record CampaignImageUploadDto(string Url);



public sealed record CampaignSendTestRequest(IReadOnlyList<string> Recipients);

/// <summary>
/// Detail is nullable, so an outcome can be reported without extra text.
/// </summary>
public sealed record CampaignTestSendOutcomeDto(
    string Email,
    CampaignTestRecipientOutcome Outcome,
    string? Detail);

public sealed record CampaignSendTestResultDto(IReadOnlyList<CampaignTestSendOutcomeDto> Results);
