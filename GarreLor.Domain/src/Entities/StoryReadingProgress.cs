/*
 * Per-user progress through one story, kept separately for reading and for listening. Each side
 * has a percentage, a completed flag and time, a last-activity time and nullable resume position
 * fields.
 */
using System;

namespace GarreLor.Domain.Entities;

public class StoryReadingProgress : BaseEntity
{
    public string UserId { get; set; } = string.Empty;

    public int StoryId { get; set; }
    public Story Story { get; set; }

    public int PercentComplete { get; set; }
    public bool IsCompleted { get; set; }
    public DateTime? CompletedAt { get; set; }
    public DateTime LastReadAt { get; set; }

    /// <summary>
    /// The resume fields are nullable, so null means no position has been saved; the reading
    /// position can be a page or a chapter id plus a character offset.
    /// </summary>
    public int? LastReadPage { get; set; }

    public int? LastReadChapterId { get; set; }
    public int? LastReadCharacterOffset { get; set; }

    /// <summary>
    /// The audio fields mirror the reading fields, and the listening position is a chapter id plus
    /// seconds as a double.
    /// </summary>
    public int AudioPercentComplete { get; set; }
    public bool IsAudioCompleted { get; set; }
    public DateTime? AudioCompletedAt { get; set; }
    public DateTime? LastListenedAt { get; set; }

    public int? LastListenedChapterId { get; set; }
    public double? LastListenedPositionSeconds { get; set; }
}
