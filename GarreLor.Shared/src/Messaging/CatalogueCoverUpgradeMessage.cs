namespace GarreLor.Shared.Messaging;

/// <summary>
/// Queue message requesting a catalogue cover upgrade run.
/// <see cref="Trigger"/> tells a timer-originated sweep from a manual or
/// regenerate request. <see cref="StoryId"/> names a single story to
/// (re)generate; <c>null</c> (the default) means a bulk sweep.
/// </summary>
public record CatalogueCoverUpgradeMessage(
    string Trigger,
    DateTime RequestedAtUtc,
    int? StoryId = null)
{
    /// <summary>Service-queue name.</summary>
    public const string QueueName = "coverupgradeprocessor";
    /// <summary>
    /// Fixed session id, so every cover upgrade request shares one session and the session-enabled
    /// queue handles them one at a time, in order.
    /// </summary>
    public const string SessionId = "catalogue-cover-upgrade";
    /// <summary>
    /// Allowed values of Trigger.
    /// </summary>
    public const string TriggerTimer = "timer";
    public const string TriggerManual = "manual";
    public const string TriggerRegenerate = "regenerate";
}
