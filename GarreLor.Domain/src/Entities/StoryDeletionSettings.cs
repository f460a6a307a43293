/*
 * A settings row whose grace period defaults to 30 days and which records the id of the user who
 * last changed it.
 */
namespace GarreLor.Domain.Entities;

public sealed class StoryDeletionSettings : BaseEntity
{
    public int GracePeriodDays { get; set; } = 30;
    public string UpdatedByUserId { get; set; }
}
