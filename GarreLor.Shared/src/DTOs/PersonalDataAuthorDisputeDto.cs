using System;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Personal-data-access payload projection for a dispute the author filed against a balance entry or a payout
/// batch, so authors can review their dispute history.
/// </summary>
/// <remarks>
/// A dispute references either a single balance entry or a payout batch; consumers use whichever of
/// <c>ReferenceEntryId</c> / <c>ReferencePayoutBatchId</c> is non-null.
/// </remarks>
/// <param name="Id">Correlation key of the dispute.</param>
/// <param name="Subject">Author's brief headline for the dispute, emitted verbatim.</param>
/// <param name="BodyText">Free-form dispute description supplied by the author, emitted verbatim.</param>
/// <param name="ReferenceEntryId">Balance entry the dispute refers to, or <c>null</c> when it refers to a payout batch.</param>
/// <param name="ReferencePayoutBatchId">Payout batch the dispute refers to, or <c>null</c> when it refers to a single entry.</param>
/// <param name="Status">Workflow position as stored on the row (e.g. <c>Filed</c>, <c>UnderReview</c>, <c>Resolved</c>, <c>Declined</c>).</param>
/// <param name="SubmittedAtUtc">UTC timestamp at which the dispute was filed.</param>
/// <param name="ResolvedAtUtc">UTC timestamp at which the dispute was closed, or <c>null</c> while it is still open.</param>
/// <param name="ReviewerResponse">Reviewer note on a closed dispute, or <c>null</c> while it is still open.</param>
/// <param name="LedgerAdjustmentProposalId">Balance adjustment proposal linked to the dispute, or <c>null</c> when none was created.</param>
public sealed record PersonalDataAuthorDisputeDto(
    Guid Id,
    string Subject,
    string BodyText,
    Guid? ReferenceEntryId,
    Guid? ReferencePayoutBatchId,
    string Status,
    DateTime SubmittedAtUtc,
    DateTime? ResolvedAtUtc,
    string? ReviewerResponse,
    Guid? LedgerAdjustmentProposalId);
