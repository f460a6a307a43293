namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>
/// One-line aggregate over <c>campaign_recipients</c> + <c>campaign_library_events</c> for
/// a single campaign. <c>OpenRate</c> / <c>ClickRate</c> are fractions in [0,1] computed
/// against <c>SentCount</c> so an unsent campaign reports 0 instead of NaN.
/// </summary>
public sealed record CampaignStatsDto(
    int RecipientCount,
    int SentCount,
    int FailedCount,
    int UniqueOpens,
    int TotalClicks,
    int UniqueClicks,
    int UnsubscribeCount,
    double OpenRate,
    double ClickRate);

/// <summary>
/// TotalClicks counts every click on this URL, while UniqueClicks counts each recipient at most
/// once, so UniqueClicks never exceeds TotalClicks.
/// </summary>
public sealed record CampaignLinkStatDto(
    string Url,
    int TotalClicks,
    int UniqueClicks);

/// <summary>
/// Name and the timestamps are nullable; a null SentAt, OpenedAt or ClickedAt means that step has
/// not happened for this recipient.
/// </summary>
public sealed record CampaignRecipientRowDto(
    string Email,
    string? Name,
    string Status,
    DateTime? SentAt,
    DateTime? OpenedAt,
    DateTime? ClickedAt);
