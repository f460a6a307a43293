namespace GarreLor.Domain.Entities;

/// <summary>
/// Actual idempotency ledger: exactly one <b>delivered</b> prompt email per (account, UTC day).
/// Claimed (unique insert) only at the actual SMTP send, never at enqueue, so a queued/failed
/// send never consumes the day — the next Signal tick retries. This is the single
/// account-attributed delivery authority for the campaign.
/// </summary>
public class DailyPromptSend : BaseEntity
{
    /// <summary>
    /// Account the day is claimed for; together with the UTC day of SentUtc it forms the
    /// one-per-day key, so a second send that day fails the unique insert.
    /// </summary>
    public string UserId { get; set; } = string.Empty;
    /// <summary>
    /// Stamped at the actual send, not at enqueue, so a queued or failed send leaves the day
    /// unclaimed for the next tick.
    /// </summary>
    public DateTime SentUtc { get; set; }
    /// <summary>
    /// Optional pointer to the campaign; not part of the one-per-day key.
    /// </summary>
    public int? CampaignId { get; set; }
}
