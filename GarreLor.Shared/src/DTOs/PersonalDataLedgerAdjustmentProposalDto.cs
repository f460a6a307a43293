using System;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Personal-data-access payload projection for a balance adjustment proposal, so authors can review which
/// corrections to their balance were proposed, by whom, and how they were resolved.
/// </summary>
/// <param name="Id">Correlation key of the proposal.</param>
/// <param name="AmountEurCents">Signed amount in EUR cents to add (positive) or subtract (negative) from the balance.</param>
/// <param name="Reason">Reviewer-supplied reason, emitted verbatim.</param>
/// <param name="EvidenceLinks">Evidence references as stored on the row, emitted verbatim.</param>
/// <param name="ProposedByActorId">Opaque id of the actor who proposed the adjustment.</param>
/// <param name="ProposedAtUtc">UTC timestamp at which the proposal was created.</param>
/// <param name="Status">Workflow state as stored on the row (e.g. <c>Proposed</c>, <c>Committed</c>, <c>Rejected</c>).</param>
/// <param name="ResolvedByActorId">Opaque id of the reviewer who resolved the proposal, or <c>null</c> while it is pending.</param>
/// <param name="ResolvedAtUtc">UTC timestamp of the resolution, or <c>null</c> while the proposal is pending.</param>
/// <param name="CommittedEntryId">Balance entry written when the proposal was committed, or <c>null</c> otherwise.</param>
public sealed record PersonalDataLedgerAdjustmentProposalDto(
    Guid Id,
    long AmountEurCents,
    string Reason,
    string EvidenceLinks,
    string ProposedByActorId,
    DateTime ProposedAtUtc,
    string Status,
    string? ResolvedByActorId,
    DateTime? ResolvedAtUtc,
    Guid? CommittedEntryId);
