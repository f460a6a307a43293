/*
 * A user's subscription to a root story, with the time of the last notification and a nullable
 * GUID claim token.
 */
using System;

namespace GarreLor.Domain.Entities;

public class StorySubscription : BaseEntity
{
    public string UserId { get; set; } = string.Empty;

    public int RootStoryId { get; set; }
    public Story RootStory { get; set; }

    public DateTime? LastNotifiedUtc { get; set; }

    public System.Guid? NotificationClaimToken { get; set; }
}
