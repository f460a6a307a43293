using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

/// <summary>One row in the admin's digest-recipient footprint. Email/locale/enabled state plus last-send timestamp — no message bodies, no preferences.</summary>
public sealed record PersonalDataAnalyticsDigestRecipientDto(
    string Email,
    string DisplayName,
    string Locale,
    bool IsEnabled,
    DateTime? LastSentAtUtc,
    DateTime CreatedAt);

/// <summary>One voice clone the admin authored. Consent timestamp, demo and sample state. <see cref="SampleProcessingApplied"/> is the persisted processing report. No raw sample audio.</summary>
public sealed record PersonalDataAuthorVoiceDto(
    int Id,
    string Name,
    string Language,
    string Status,
    DateTime? ConsentAcceptedAtUtc,
    int ConsentTextVersion,
    bool HasDemo,
    DateTime? LastUsedUtc,
    int PvcSampleCount = 0,
    double PvcTotalSampleSeconds = 0,
    bool HasProcessedSample = false,
    string? SampleProcessingApplied = null);

/// <summary>Assistant conversation aggregates — the consent timestamp and the per-day conversation counts. No per-conversation transcripts; <see cref="ConversationContentNotice"/> explains that conversation content is not included.</summary>
public sealed record PersonalDataAssistantBlockDto(
    DateTime? ConsentUtc,
    IReadOnlyList<PersonalDataAssistantUsageDto> DailyUsage,
    string ConversationContentNotice);

/// <summary>One day's conversation count for the <see cref="PersonalDataAssistantBlockDto"/>. Counts only, no content.</summary>
public sealed record PersonalDataAssistantUsageDto(DateOnly DateUtc, int ConversationCount);
