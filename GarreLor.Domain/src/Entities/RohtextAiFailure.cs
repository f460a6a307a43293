namespace GarreLor.Domain.Entities;

/// <summary>
/// Tracking for a RohtextBook that exhausted its AI retry budget.
/// Hangfire retry with exponential backoff: 1, 2, 4, 8, 16 min (delay = 2^n minutes after attempt n);
/// the job's 6th attempt (Attempts.Count == 5 at entry) still proceeds to import; the 7th run
/// (Attempts.Count == 6) synthesises without AI calls and writes a dead-letter STALE row instead
/// of throwing, so the retry budget is spent exactly once. Rows are bootstrapped by Hangfire
/// after attempt n. Rows are cleared on successful AI processing, CreateOrUpdateStory failure,
/// or successful re-run.
/// </summary>
public class RohtextAiFailure : BaseEntity
{
    /// <summary>
    /// The RohtextBook.Id as text (filesystem path / YAML file id form, e.g. "1226" or "wip/1").
    /// </summary>
    public required string BookId { get; set; }

    /// <summary>
    /// Which AI call failed: "Category", "Metadata", or "Synopsis".
    /// </summary>
    public required string CallType { get; set; }

    /// <summary>
    /// The exception message from the last failure.
    /// </summary>
    public required string ErrorMessage { get; set; }

    /// <summary>
    /// Number of attempts so far. Set on INSERT (via the service's conflict-clause
    /// upsert, which also bumps it on collision); Hangfire retries of a row already
    /// bumped this same attempt re-enter the sproc and only refresh LastAttemptAt.
    /// </summary>
    public int AttemptCount { get; set; } = 1;

    /// <summary>
    /// Timestamp of the last attempt.
    /// </summary>
    public DateTime? LastAttemptAt { get; set; }
}
