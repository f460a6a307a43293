namespace GarreLor.Shared.DTOs;

/// <summary>
/// The publication states of an IP-owner comment report — the admin
/// page's status filter carries exactly these values, and the filter rejects
/// anything else as malformed (a silently ignored typo would show an empty
/// queue and read as "all clear" while content sits unreviewed).
/// </summary>
public static class AdminCommentStatuses
{
    /// <summary>Live for readers (the static-JSON deltas omit everything else).</summary>
    public const string Visible = "visible";

    /// <summary>
    /// Withdrawn by a moderator — the rendered preview admits it was (
    /// an info-only deletion is the weakest action, taken openly).
    /// </summary>
    public const string Hidden = "hidden";

    /// <summary>Held by the new-author onboarding delay, pending release.</summary>
    public const string Held = "held";

    /// <summary>Refused pre-save; the author sees text-removed copy.</summary>
    public const string Rejected = "rejected";

    /// <summary>
    /// Erased by author request: the row keeps its slot
    /// so replies survive, <see cref="AdminCommentDto.Text"/> reads empty on
    /// every oracle surface, and the bulk path's satisfied-target set is
    /// exactly this state (a repeated erase is an idempotent success).
    /// </summary>
    public const string Deleted = "deleted";

    /// <summary>
    /// Every publication state, in queue-display order; the filter dropdown
    /// renders from this list and the filter validates against it, so the two
    /// cannot drift apart.
    /// </summary>
    public static readonly string[] All = [Visible, Hidden, Held, Rejected, Deleted];

    /// <summary>Whether <paramref name="status"/> is one of the known states.</summary>
    public static bool IsValid(string status) => status is not null && Array.IndexOf(All, status) >= 0;
}

/// <summary>
/// An admin comments query. <see cref="StoryId"/> is the unambiguous
/// route-pinned scope and wins when both story fields arrive; an author or
/// story NAME that matches nothing is an empty result, never an error (the UI
/// already decided a valid name exists).
/// </summary>
/// <param name="StoryId">Filter to one story, by id.</param>
/// <param name="StorySlug">Filter to one story, by metadata slug.</param>
/// <param name="AuthorId">Filter to one author, by id.</param>
/// <param name="AuthorName">Filter to one author, by display name.</param>
/// <param name="From">Earliest comment time (UTC), inclusive.</param>
/// <param name="To">Latest comment time (UTC), inclusive.</param>
/// <param name="Contains">Comment-text substring filter ("contain" approx. criterion).</param>
/// <param name="Status">One of <see cref="AdminCommentStatuses"/>; null reads the whole queue.</param>
public sealed record AdminCommentFilter(
    int? StoryId = null,
    string? StorySlug = null,
    int? AuthorId = null,
    string? AuthorName = null,
    DateTime? From = null,
    DateTime? To = null,
    string? Contains = null,
    string? Status = null);

/// <summary>
/// One row of the admin comments list — LIST DISCLOSURE BOUNDARY:
/// carries exactly the fields the table renders and nothing
/// of the commenter beyond the display name they are keyed by in the filter.
/// </summary>
/// <param name="Id">Comment id — the report's target, and a row action's.</param>
/// <param name="StoryId">Story id (the filter facet's value).</param>
/// <param name="StorySlug">
/// Canonical story slug, for the row's read-only "view" link.
/// </param>
/// <param name="StoryTitle">Story title, for the story column.</param>
/// <param name="AuthorId">Commenter id (the filter facet's value).</param>
/// <param name="AuthorName">Commenter display name, for display and filtering.</param>
/// <param name="ParentCommentId">Parent id for a reply; null for a top-level comment.</param>
/// <param name="CreatedAt">Comment time (UTC) — the sort key.</param>
/// <param name="Text">The comment text.</param>
/// <param name="Status">One of <see cref="AdminCommentStatuses"/>.</param>
public sealed record AdminCommentDto(
    int Id,
    int StoryId,
    string StorySlug,
    string StoryTitle,
    int AuthorId,
    string AuthorName,
    int? ParentCommentId,
    DateTime CreatedAt,
    string Text,
    string Status);

/// <summary>
/// A bulk admin delete — the moderator path and the author
/// self-erase both end in this call. One target cannot span stories
/// (ids are global), so the per-story reconcile still runs once per story the
/// targets touched, not once per ack — the batch stays atomic from every
/// reader's view.
/// </summary>
public sealed record AdminCommentBatchDeleteRequest(IReadOnlyList<int> Ids);

/// <summary>
/// The per-target outcome of a bulk admin delete.
/// </summary>
/// <param name="Id">The target id, as requested.</param>
/// <param name="Outcome">
/// One of <c>"deleted"</c> (erased by this call, or already erased — a repeat
/// is an idempotent success), <c>"not_found"</c> (no such comment), or
/// <c>"forbidden_parent"</c> (a reply-bearing comment: removing it would
/// reparent its replies, which the server refuses for everyone
/// including admins).
/// </param>
/// <param name="StoryId">
/// The target's story — populated only for <c>"deleted"</c>; this is the
/// story key the endpoint reconciles once per distinct story after the batch
/// commits.
/// </param>
public sealed record AdminCommentDeleteResultDto(
    int Id,
    string Outcome,
    int? StoryId);
