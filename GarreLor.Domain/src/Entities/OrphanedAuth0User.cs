namespace GarreLor.Domain.Entities;

/// <summary>
/// An Auth0 account whose Auth0 row could not be deleted after the Hangfire purge
/// retry budget was exhausted. Pulled out of the tick loop on day AttemptCount = CAP (3)
/// and parked here for operator review, so the purge job does not indefinitely re-attempt
/// a row that operations already knows about and has chosen not to fix automatically
/// (e.g. Auth0 user manually unlinked, tenant hand-migrated, or credentials rotated).
///
/// Cleared by SuperAdmin via DELETE on the orphan endpoint once the row is reconciled
/// with Auth0 manually. Until then, a re-tick on a newer purge candidate will not
/// add a new row for the same Auth0 user — the partial unique index on
/// (Auth0UserId) WHERE ResolvedAtUtc IS NULL enforces one unresolved orphan per
/// Auth0 user.
/// </summary>
public class OrphanedAuth0User : BaseEntity
{
    /// <summary>Auth0 user_id for the account whose Auth0 row could not be removed (e.g. "auth0|65f00000000000000000abcd").</summary>
    public string Auth0UserId { get; set; } = string.Empty;

    /// <summary>The Author.Id that was the target of the failing purge. Stored so the orphan-resolve UI can show "this is the orphan for delete: author 447".</summary>
    public int OriginalAuthorId { get; set; }

    /// <summary>The original UtcNow + 30 days deadline copied from the source Author row at the time of failure. Diagnostic only — once an orphan is created, the global tick stops retrying this user.</summary>
    public DateTime OriginalPurgeAtUtc { get; set; }

    /// <summary>Number of UserPurger.PurgeAccount attempts (failed Auth0 calls + the first try). Capped at 3 by the tick before this row is persisted.</summary>
    public int AttemptCount { get; set; } = 1;

    /// <summary>UTC time of the most recent failed Auth0 attempt. Updated on every subsequent retry that also fails to mark the row stale-now if it stops being retried via the orphan-resolve flow.</summary>
    public DateTime LastAttemptAtUtc { get; set; }

    /// <summary>The final outer exception message from the throwing call site, suitable for surfaced diagnostics. Length is whatever EF sets on the SQL side — keep it reasonably short on the source side so the row stays useful in the admin UI.</summary>
    public string? LastError { get; set; }

    /// <summary>UTC time when SuperAdmin cleared this orphan after manual Auth0 reconciliation. Null while unresolved.</summary>
    public DateTime? ResolvedAtUtc { get; set; }
}
