namespace GarreLor.Domain.Entities;

public class NotificationRecipient : BaseEntity
{
    /// <summary>
    /// Notification this delivery row belongs to; one row per recipient of the notification.
    /// </summary>
    public int NotificationId { get; set; }
    public Notification Notification { get; set; } = null!;
    /// <summary>
    /// User id of the recipient; read and dismiss state are tracked per recipient, not per
    /// notification.
    /// </summary>
    public string RecipientUserId { get; set; } = string.Empty;
    /// <summary>
    /// Read flag; set together with ReadAt so the two stay consistent.
    /// </summary>
    public bool IsRead { get; set; }
    /// <summary>
    /// When the recipient read it; null while unread.
    /// </summary>
    public DateTime? ReadAt { get; set; }
    /// <summary>
    /// Payout-reminder lifecycle. At most once per calendar month per
    /// reminder type (amount / threshold / overdue), enforced by the job's state machine,
    /// not by these columns alone: re-arms if the author makes another sale with claimable
    /// balance still below threshold (fresh reminder instance), if the balance later drops
    /// small (those rows go to the cancelled state), or if the balance is paid out.
    /// Distinct from <see cref="ReadAt"/>: read-marking is connection-scoped (official
    /// Web Push API; a PWA home-screen install has a separate cookie jar and always reads
    /// false), dismissal marks every copy on every connection via the recipient's bell
    /// popover X (POST /notifications/{id}/dismiss).
    /// </summary>
    public DateTime? DismissedAt { get; set; }
}
