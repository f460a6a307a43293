/*
 * Immutable positional records that carry a person's data for export: reports, block events, email
 * campaign activity and marketing lead details.
 */
using System;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// ResolvedAt is nullable, unlike CreatedAt, so a report can be exported without a resolution time.
/// </summary>
public sealed record PersonalDataReportDto(
    int Id,
    string TargetKind,
    int TargetId,
    string Reason,
    string Comment,
    string Status,
    DateTime CreatedAt,
    DateTime? ResolvedAt);

public sealed record PersonalDataBlockEventDto(
    int Id,
    string Action,
    string Reason,
    DateTime CreatedAt);

/// <summary>
/// Each delivery timestamp is nullable, so a row can show a send time with no open or click.
/// </summary>
public sealed record PersonalDataEmailCampaignActivityDto(
    string CampaignName,
    string Subject,
    DateTime? CampaignSentCompletedAt,
    string Status,
    DateTime? SentAt,
    DateTime? OpenedAt,
    DateTime? ClickedAt);

/// <summary>
/// Consent time and unsubscribe time may be absent.
/// </summary>
public sealed record PersonalDataMarketingLeadDto(
    string Email,
    string? FirstName,
    string? LastName,
    string? Company,
    string CategoryName,
    string LawfulBasis,
    string? ConsentNote,
    DateTime? ConsentAtUtc,
    DateTime CreatedAt,
    DateTime? UnsubscribedAt);
