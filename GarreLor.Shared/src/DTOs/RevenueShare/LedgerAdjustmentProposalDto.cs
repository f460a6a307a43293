using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Wire DTO surfaced to admin reviewers. Carries enough context to
/// review without a second round trip: author identity, amount,
/// justification, proposer metadata, status, and the resulting
/// ledger entry id once committed.
/// </summary>
public sealed record LedgerAdjustmentProposalDto(
    [property: JsonPropertyName("id")]                Guid Id,
    [property: JsonPropertyName("authorId")]          int AuthorId,
    [property: JsonPropertyName("authorName")]        string? AuthorName,
    [property: JsonPropertyName("authorSlug")]        string? AuthorSlug,
    [property: JsonPropertyName("amountEurCents")]    long AmountEurCents,
    [property: JsonPropertyName("reason")]            string Reason,
    [property: JsonPropertyName("evidenceLinks")]     string EvidenceLinks,
    [property: JsonPropertyName("proposedByActorId")] string ProposedByActorId,
    [property: JsonPropertyName("proposedAtUtc")]     DateTime ProposedAtUtc,
    [property: JsonPropertyName("status")]            string Status,
    [property: JsonPropertyName("resolvedByActorId")] string? ResolvedByActorId,
    [property: JsonPropertyName("resolvedAtUtc")]     DateTime? ResolvedAtUtc,
    [property: JsonPropertyName("committedEntryId")]  Guid? CommittedEntryId);

/// <summary>
/// Admin request body for creating a ledger adjustment proposal. The
/// author id is sent in the body alongside the amount, reason and
/// evidence links.
/// </summary>
public sealed record CreateLedgerAdjustmentRequest(
    [property: JsonPropertyName("authorId")]       int AuthorId,
    [property: JsonPropertyName("amountEurCents")] long AmountEurCents,
    [property: JsonPropertyName("reason")]         string Reason,
    [property: JsonPropertyName("evidenceLinks")]  string EvidenceLinks);
