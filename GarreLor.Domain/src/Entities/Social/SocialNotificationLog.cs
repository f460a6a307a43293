using System;

namespace GarreLor.Domain.Entities.Social;

/// <summary>
/// One row per (connection, distinct error-hash) that we have surfaced to the
/// author. Used to dedupe the push so flaky networks never spam the inbox.
/// </summary>
public class SocialNotificationLog
{
    /// <summary>
    /// Primary key.
    /// </summary>
    public int Id { get; set; }
    public int SocialConnectionId { get; set; }
    public SocialConnection SocialConnection { get; set; } = null!;
    /// <summary>
    /// Together with SocialConnectionId forms the dedupe key: one notification per distinct error
    /// per connection.
    /// </summary>
    public string ErrorHash { get; set; } = string.Empty;
    /// <summary>
    /// When the author was notified about this error.
    /// </summary>
    public DateTime SentUtc { get; set; }
}
