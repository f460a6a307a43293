/*
 * Immutable records for newsletter admin data: delivery event counts per kind within a day window,
 * daily send, open and click points, per-story click totals, and a test send's request and
 * outcome.
 */
namespace GarreLor.Shared.DTOs;

public sealed record NewsletterKindDeliveryStatsDto(
    string Kind,
    int Sent,
    int Delivered,
    int Bounced,
    int Dropped,
    int Deferred,
    int SpamReported,
    int Unsubscribed,
    int Opened,
    int Clicked);

public sealed record NewsletterDeliveryInsightsDto(
    int WindowDays,
    IReadOnlyList<NewsletterKindDeliveryStatsDto> ByKind);

public sealed record NewsletterAdminDailyPointDto(
    DateTime Day,
    int Sends,
    int Opens,
    int Clicks);

public sealed record NewsletterAdminTopStoryDto(
    int StoryId,
    string Slug,
    string Title,
    int ClickCount,
    DateTime LastClickedAt);

public sealed record NewsletterSendTestRequestDto(string Kind, int? StoryId);

/// <summary>
/// StoryId and StorySlug are nullable, so a result can report Sent and Reason without naming a
/// story.
/// </summary>
public sealed record NewsletterSendTestResultDto(bool Sent, string Reason, int? StoryId, string? StorySlug);
