namespace GarreLor.Domain.Entities;

/// <summary>
/// Append-only record of an admin manipulation of another user's account (e.g. a
/// support-driven credit grant). Persists for compliance / abuse review even after the
/// operator's own action would otherwise be ephemeral.
///
/// Both the actor and the target identities are recorded as denormalized snapshots so
/// the row remains meaningful after the underlying user / author is later renamed or
/// deleted. <see cref="TargetAuthorId"/> is a soft FK (no cascade — we want the audit
/// row to survive a hard delete of the target so the historical record is preserved).
///
/// Source-IP and user-agent snapshot at write time give the operator a forensic trail
/// without forcing a separate login-session table.
///
/// IMPORTANT: this table must never be truncated by application code. Add new action
/// types via the <see cref="AdminAuditAction"/> enum and a fresh migration; do NOT add
/// a "delete" path.
/// </summary>
public class AdminAuditEvent : BaseEntity
{
    /// <summary>What the admin did. New action types extend this enum.</summary>
    public AdminAuditAction Action { get; set; }

    /// <summary>Snapshot of the admin who performed the action — survives the admin's own deletion.</summary>
    public string ActorUserId { get; set; } = string.Empty;
    /// <summary>
    /// Snapshot of the admin's name at write time, kept with ActorUserId so the row stays readable
    /// after the admin is renamed or deleted.
    /// </summary>
    public string ActorDisplayName { get; set; }
    /// <summary>
    /// Address and browser captured when the row is written; null when the request did not supply
    /// them.
    /// </summary>
    public string? ActorIpAddress { get; set; }
    public string? ActorUserAgent { get; set; }

    /// <summary>Optional soft FK to the target author — null for actions that target the user, not a specific author (e.g. creating an account).</summary>
    public int? TargetAuthorId { get; set; }
    /// <summary>
    /// Navigation for TargetAuthorId; it may be null even when the id is set, since the row
    /// outlives a hard delete of the author.
    /// </summary>
    public Author? TargetAuthor { get; set; }

    /// <summary>Snapshot of the target's display name so the row stays readable post-delete.</summary>
    public string? TargetDisplayName { get; set; }

    /// <summary>Amount involved, in credits — used by CreditGrant; null for non-credit actions.</summary>
    public long? CreditAmount { get; set; }

    /// <summary>Reason code, stored as the canonical case-sensitive code.</summary>
    public string? ReasonCode { get; set; }

    /// <summary>Optional admin-supplied note. Free text: may contain personal data.</summary>
    public string? Note { get; set; }
}

/// <summary>
/// Stored values are persisted rows, so existing members keep their numbers; new actions take new
/// values rather than reusing or renumbering CreditGrant = 0.
/// </summary>
public enum AdminAuditAction
{
    /// <summary>Admin gifted credits to one of the user's authors.</summary>
    CreditGrant = 0
}
