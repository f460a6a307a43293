/*
 * Carries one campaign's full detail as an immutable record, with its statistics nested in a
 * CampaignStatsDto.
 */
namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>
/// Content and audience stay raw strings, and only CreatedAt is a required timestamp.
/// </summary>
public sealed record CampaignDetailDto(
    int Id,
    string Name,
    string Subject,
    string? PreheaderText,
    string? FromSender,
    string ContentLanguage,
    string ContentJson,
    string AudienceJson,
    string Status,
    DateTime CreatedAt,
    DateTime? ScheduledAt,
    DateTime? SentStartedAt,
    DateTime? SentCompletedAt,
    CampaignStatsDto Stats);
