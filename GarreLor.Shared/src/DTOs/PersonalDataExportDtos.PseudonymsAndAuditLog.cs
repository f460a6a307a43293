/*
 * Immutable positional records describing a person's exported data: narrations, pseudonyms,
 * followed pseudonyms and an activity log. The log block nests two lists of audit-entry records,
 * and all other records are flat value holders.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataPersonalNarrationDto(
    int StoryId,
    string StoryTitle,
    string Status,
    bool IsShared,
    DateTime CreatedAt);

public sealed record PersonalDataPseudonymDto(
    int Id,
    string Slug,
    string Name,
    string AvatarUrl,
    string Bio,
    int FollowerCount,
    int StoryCount,
    DateTime? DeletionRequestedAt,
    DateTime CreatedAt);

public sealed record PersonalDataPseudonymFollowDto(
    int PseudonymId,
    string PseudonymSlug,
    string PseudonymName,
    DateTime FollowedAt);

/// <summary>
/// Groups the activity log into two separate lists, one per entry record type.
/// </summary>
public sealed record PersonalDataActivityLogBlockDto(
    IReadOnlyList<PersonalDataAuditEntryDto> OwnActions,
    IReadOnlyList<PersonalDataAuditActionOnAccountDto> ActionsOnYourAccount);

public sealed record PersonalDataAuditEntryDto(
    DateTime OccurredAtUtc,
    string Category,
    string EventType,
    string SubjectType,
    string SubjectId);

/// <summary>
/// Holds only time and event type, with none of the category or subject fields that own-action
/// entries carry.
/// </summary>
public sealed record PersonalDataAuditActionOnAccountDto(
    DateTime OccurredAtUtc,
    string EventType);
