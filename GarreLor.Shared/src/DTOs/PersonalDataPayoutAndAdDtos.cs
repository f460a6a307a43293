/*
 * Immutable positional records carrying payout batch and ad impression data, with money held as
 * whole euro cents in long fields and no logic of their own.
 */
using System;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// RetryOfBatchId, when set, holds another batch's Id.
/// </summary>
public sealed record PersonalDataPayoutBatchDto(
    Guid Id,
    DateOnly BatchDate,
    long AmountEurCents,
    string StripeTransferId,
    long StripeFeeEurCents,
    string Status,
    string? FailureReason,
    Guid? RetryOfBatchId);

/// <summary>
/// GrossPaidEurMicros is optional beside the required cents amount; IsUnpriced defaults to false,
/// so callers may omit it.
/// </summary>
public sealed record PersonalDataAdImpressionDto(
    Guid Id,
    int? StoryId,
    string Network,
    string Placement,
    DateTime OccurredAtUtc,
    long GrossPaidEurCents,
    long? GrossPaidEurMicros,
    long NetworkFeeEurCents,
    Guid? ReversesImpressionId,
    Guid? ReconciliationBatchId,
    string? IpPrefix,
    bool? IsAnonymousViewer,
    bool IsUnpriced = false);

/// <summary>
/// StoryId is required here, unlike on the impression record.
/// </summary>
public sealed record PersonalDataAdImpressionFlaggedDto(
    Guid Id,
    string FlagSource,
    int StoryId,
    string Network,
    string Placement,
    long ReportedGrossEurCents,
    long CeilingEurCents,
    DateTime OccurredAtUtc,
    string Status,
    DateTime? ResolvedAtUtc,
    string? ReviewerNote);
