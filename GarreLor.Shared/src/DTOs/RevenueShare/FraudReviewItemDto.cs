namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// One row in the admin fraud-review queue.
///
/// Lets management see, at a glance, which suspicious ad-revenue postbacks
/// are waiting for a human decision:
///   * who the story belongs to (author id + name),
///   * which network / placement that ad unit sits on,
///   * the reported gross EUR value vs. the ceiling so the
///     amount that tripped the rule is obvious,
///   * a copy of the raw payload the network sent us, and
///   * the status (Pending / Approved / Rejected) together with
///     who resolved it and when.
///
/// Properties:
/// Id — FraudReviewItem row id; used to drive the Approve / Reject POSTs.
/// StoryId — identifier of the story owning the impression.
/// AuthorId — author of the story.
/// AuthorName — plain text author name for the UI row.
/// AuthorSlug — URL slug. Optional so the grid can deep-link.
/// Network — name of the ad network (e.g. "Google AdManager").
/// Placement — placement identifier of the ad unit.
/// ReportedGrossEurCents — what the network logged.
/// CeilingEurCents — the threshold the reported gross failed to fit under.
/// RawNetworkPayload — verbatim request body as a string.
/// OccurredAtUtc — when the impression was observed by the platform.
/// Status — "Pending", "Approved" or "Rejected".
/// ResolvedByActorId — actor who performed the approve/reject. Null until
/// resolved.
/// ResolvedAtUtc — when the resolver acted. Null until resolved.
/// LedgerAdjustmentProposalId — ledger adjustment proposal filed on approval.
/// Null until approved, and null for Rejected items.
/// ReviewerNote — free-form note captured on approve/reject.
/// </summary>
public sealed record FraudReviewItemDto(
    Guid Id,
    int StoryId,
    int AuthorId,
    string AuthorName,
    string? AuthorSlug,
    string Network,
    string Placement,
    long ReportedGrossEurCents,
    long CeilingEurCents,
    string RawNetworkPayload,
    DateTime OccurredAtUtc,
    string Status,
    string? ResolvedByActorId,
    DateTime? ResolvedAtUtc,
    Guid? LedgerAdjustmentProposalId,
    string? ReviewerNote);

/// <summary>
/// Body of POST /api/admin/fraud-review/{id}/approve.
///
/// Note — optional free-form text recorded on the resolved
/// FraudReviewItem.
/// </summary>
public sealed record ApproveFraudReviewRequest(string? Note);

/// <summary>
/// Body of POST /api/admin/fraud-review/{id}/reject.
///
/// Note — optional free-form text recorded on the resolved
/// FraudReviewItem.
/// </summary>
public sealed record RejectFraudReviewRequest(string? Note);
