using System;

namespace GarreLor.Domain.Entities.Social;

/// <summary>
/// One post's plan inside a day's plan. <see cref="TargetUtc"/> is the UTC instant the
/// post is due.
/// </summary>
public class CategoryPickSlot
{
    /// <summary>
    /// Primary key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// FK to <see cref="CategoryPickPlan.Id"/>.
    /// </summary>
    public int PlanId { get; set; }
    public CategoryPickPlan Plan { get; set; } = null!;

    /// <summary>
    /// Position of this post within the day's plan.
    /// </summary>
    public int SlotIndex { get; set; }
    /// <summary>
    /// UTC instant the post is due; PickDate on the plan is a calendar day.
    /// </summary>
    public DateTime TargetUtc { get; set; }
    public int StoryId { get; set; }
    public int CategoryId { get; set; }

    public CategoryPickSlotStatus Status { get; set; }
    public DateTime CreatedUtc { get; set; }
    /// <summary>
    /// Null until the slot has actually been posted.
    /// </summary>
    public DateTime? PostedUtc { get; set; }
}
