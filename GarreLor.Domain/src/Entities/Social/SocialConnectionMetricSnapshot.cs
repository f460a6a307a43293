using System;

namespace GarreLor.Domain.Entities.Social;

/// <summary>
/// One <see cref="SocialConnection"/>'s captured metrics for one calendar
/// day (<see cref="CapturedDay"/>).
/// </summary>
public class SocialConnectionMetricSnapshot
{
    public int Id { get; set; }

    /// <summary>FK to <see cref="SocialConnection.Id"/>.</summary>
    public int SocialConnectionId { get; set; }
    /// <summary>
    /// Required navigation to the owning connection.
    /// </summary>
    public SocialConnection SocialConnection { get; set; } = null!;

    /// <summary>The day this snapshot represents (one per day per connection).</summary>
    public DateOnly CapturedDay { get; set; }

    /// <summary>Row-write UTC — for staleness banner + last-sync label.</summary>
    public DateTime CapturedUtc { get; set; }

    /// <summary>Follower count.</summary>
    public int? Followers { get; set; }

    /// <summary>Following count; null where the network does not report it.</summary>
    public int? Following { get; set; }

    /// <summary>Total post count on the platform.</summary>
    public int? PostCount { get; set; }

    /// <summary>
    /// Lifetime impressions across all posts; null where the network does not report it.
    /// </summary>
    public long? Impressions { get; set; }

    /// <summary>Lifetime unique accounts reached; null where the network does not report it.</summary>
    public long? Reach { get; set; }

    /// <summary>Lifetime profile views; null where the network does not report it.</summary>
    public long? ProfileViews { get; set; }

    /// <summary>
    /// Engagement total at capture time.
    /// </summary>
    public long? Engagements { get; set; }

    /// <summary>
    /// Whether insights could be read for this connection; see
    /// <see cref="InsightsUnavailableReason"/> for the explanation when they could not.
    /// </summary>
    public SocialInsightAvailability InsightsAvailability { get; set; }

    /// <summary>
    /// Why insights are unavailable, if they are.
    /// </summary>
    public string? InsightsUnavailableReason { get; set; }

    /// <summary>
    /// CreatedUtc and UpdatedUtc are row audit times; CapturedUtc is the staleness signal.
    /// </summary>
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
