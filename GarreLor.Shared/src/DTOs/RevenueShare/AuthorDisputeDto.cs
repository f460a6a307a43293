using System;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Public projection of a disputes row.
/// </summary>
public sealed record AuthorDisputeDto(
    Guid Id,
    int AuthorId,
    string AuthorName,
    string AuthorSlug,
    string Subject,
    string BodyText,
    Guid? ReferenceEntryId,
    Guid? ReferencePayoutBatchId,
    string Status,
    DateTime SubmittedAtUtc,
    string? AssignedToActorId,
    string? ResolvedByActorId,
    DateTime? ResolvedAtUtc,
    string? ReviewerResponse,
    Guid? LedgerAdjustmentProposalId);

/// <summary>
/// Request body for submitting an author dispute.
/// </summary>
public sealed record SubmitAuthorDisputeRequest(
    string Subject,
    string BodyText,
    Guid? ReferenceEntryId,
    Guid? ReferencePayoutBatchId);

/// <summary>
/// Request body for accepting an author dispute.
/// </summary>
public sealed record AcceptAuthorDisputeRequest(
    long AmountEurCents,
    string Reason,
    string? EvidenceLinks);
