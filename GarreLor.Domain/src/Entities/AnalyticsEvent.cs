/*
 * Records one analytics event: when it occurred, its kind string, optional links to a session,
 * user, story, chapter, category and short link, optional reading measures, free-form metadata,
 * and flags for seeded, bot, test and staff traffic.
 */
using System;

namespace GarreLor.Domain.Entities;

public class AnalyticsEvent
{
    public long Id { get; set; }

    public DateTime OccurredAt { get; set; }

    /// <summary>
    /// This is a plain string with no check here; AnalyticsEventKinds.IsValid is the membership
    /// test for it.
    /// </summary>
    public string EventKind { get; set; } = string.Empty;

    public int? SessionId { get; set; }
    public AnalyticsSession? Session { get; set; }

    public string? UserId { get; set; }

    public bool? IsPremium { get; set; }

    public int? StoryId { get; set; }
    public int? StoryVersionId { get; set; }
    public int? ChapterId { get; set; }
    public int? CategoryId { get; set; }
    public int? ShortLinkId { get; set; }

    public int? PageNumber { get; set; }
    public int? WordCount { get; set; }
    public int? DurationMs { get; set; }
    /// <summary>
    /// No range is enforced on these measures here.
    /// </summary>
    public int? ScrollDepthPct { get; set; }

    public string? Metadata { get; set; }

    public bool IsSeeded { get; set; }
    public bool IsBot { get; set; }

    public bool IsE2eTest { get; set; }

    public bool IsStaff { get; set; }
}
