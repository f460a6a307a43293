namespace GarreLor.Domain.Entities;

/// <summary>
/// A search-index maintenance run driven through the admin UI.
///
/// <para>Exactly one row is active at a time, marked by <c>IsActive</c>.</para>
/// </summary>
public class SearchIndexOperation : BaseEntity
{
    /// <summary><c>searchindex:&lt;kind&gt;:&lt;id&gt;</c>, or the refusal path's own tag.</summary>
    public string Replica { get; set; } = "";
    /// <summary>
    /// Which maintenance run this row records.
    /// </summary>
    public SearchIndexOperationKind Kind { get; set; }
    /// <summary>
    /// New rows start as Running and move to a final state when the run ends.
    /// </summary>
    public SearchIndexOperationState State { get; set; } = SearchIndexOperationState.Running;

    /// <summary>
    /// True exactly while a run holds the slot. There is no "is there one right now?" check
    /// that could be raced — <c>SearchIndexOperationTracker.TryStart</c> takes the slot with a
    /// single conditional write, and every replica consults that write's return value.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// Start time of the run.
    /// </summary>
    public DateTime StartedAtUtc { get; set; }
    /// <summary>
    /// Refreshed while the run is alive; a stale value means the worker stopped reporting.
    /// </summary>
    public DateTime LastHeartbeatUtc { get; set; }
    /// <summary>
    /// Null while running.
    /// </summary>
    public DateTime? FinishedAtUtc { get; set; }

    /// <summary>
    /// Counts reported by the run; null until known.
    /// </summary>
    public int? Indexed { get; set; }
    public int? OrphansRemoved { get; set; }

    /// <summary>
    /// A run that was ASKED TO STOP ends as <c>Cancelled</c>, not <c>Completed</c>: a cancelled
    /// run that still reported success would say its remaining work was done. The tracker does
    /// not over-claim a worker that already started its index-only pass before the request
    /// (see <c>AdminSearchIndexOrphanCleanup.RunAsync</c>), so the row can finish either way.
    /// </summary>
    public bool Refused { get; set; }
    /// <summary>
    /// Why the run was refused; meaningful only when Refused is true.
    /// </summary>
    public string? RefusalReason { get; set; }

    /// <summary>
    /// Failure message; null when the run did not fail.
    /// </summary>
    public string? Error { get; set; }
}
