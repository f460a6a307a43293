/*
 * Records one attempt to upgrade a story's cover, with its outcome, the cover URLs before and
 * after, the template, a failure reason and the duration in milliseconds. AfterCoverUrl has no
 * default, so it can stay null when no new cover results.
 */
using System;

namespace GarreLor.Domain.Entities;

public class StoryCoverUpgrade : BaseEntity
{
    public int StoryId { get; set; }
    public Story Story { get; set; }

    public DateTime AttemptedAtUtc { get; set; }
    public CoverUpgradeOutcome Outcome { get; set; }
    public string BeforeCoverUrl { get; set; } = string.Empty;
    public string AfterCoverUrl { get; set; }
    public string TemplateId { get; set; }
    public string FailureReason { get; set; }
    public int DurationMs { get; set; }
}
