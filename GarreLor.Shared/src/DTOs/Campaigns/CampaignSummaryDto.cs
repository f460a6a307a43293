/*
 * Immutable record giving a campaign's list view: identity, status, language and flat integer
 * counts.
 */
namespace GarreLor.Shared.DTOs.Campaigns;

public sealed record CampaignSummaryDto(
    int Id,
    string Name,
    string Subject,
    string Status,
    string ContentLanguage,
    int RecipientCount,
    int SentCount,
    int OpenCount,
    int ClickCount,
    DateTime CreatedAt,
    DateTime? SentCompletedAt);
