using System;

namespace GarreLor.Domain.Entities.Social;

/// <summary>An attempt to post a story to a connected network.</summary>
public class SocialPost
{
    /// <summary>
    /// Primary key.
    /// </summary>
    public int Id { get; set; }
    public int SocialConnectionId { get; set; }
    public SocialConnection SocialConnection { get; set; } = null!;
    public int StoryId { get; set; }
    public string Caption { get; set; } = string.Empty;
    /// <summary>
    /// Calendar day the post belongs to; null when it is not tied to a day.
    /// </summary>
    public DateOnly? SendDay { get; set; }
    public SocialPostStatus Status { get; set; }
    public string? ExternalPostId { get; set; }
    public string? ImageUrl { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Non-nullable; set it when the attempt is recorded.
    /// </summary>
    public DateTime PostedUtc { get; set; }
    public SocialPostTriggerKind TriggerKind { get; set; }
    /// <summary>
    /// CategoryId and SlotIndex are optional and pair with a category-pick slot when TriggerKind
    /// comes from one.
    /// </summary>
    public int? CategoryId { get; set; }
    public int? SlotIndex { get; set; }

    /// <summary>
    /// E2E-test: persisted flag (default false) marking post rows seeded by
    /// end-to-end tests so counts can filter to real-traffic rows only.
    /// </summary>
    public bool IsE2eTest { get; set; }
}
