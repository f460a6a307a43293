using System;
using System.Collections.Generic;
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Money is held as whole cents in a long, and the quote, its time and the acceptance time are
/// nullable. Payment, LatestDelivery and Chapters default to null, so callers may leave them out.
/// </summary>
public record VoiceOfferDetailDto(
    int Id,
    int StoryId,
    string BriefStoryTitle,
    int BriefChapterCount,
    int BriefWordCount,
    string BriefLanguage,
    string BriefTone,
    DateTime? TargetDeadlineUtc,
    string AuthorContactName,
    int SpeakerId,
    string SpeakerDisplayName,
    VoiceOfferStatus Status,
    long? QuoteAmountCents,
    string Currency,
    int CommissionBps,
    IReadOnlyList<VoiceOfferMessageDto> Messages,
    DateTime CreatedAtUtc,
    DateTime? QuotedAtUtc,
    DateTime? AcceptedAtUtc,
    PricingBreakdownDto Payment = null,
    VoiceOfferDeliveryDto LatestDelivery = null,
    IReadOnlyList<VoiceOfferChapterDto> Chapters = null);

public record CreateVoiceOfferRequestDto(
    int StoryId,
    int SpeakerId,
    string BriefTone,
    DateTime? TargetDeadlineUtc);

/// <summary>
/// The amount is in integer cents, and Currency becomes "EUR" when the caller leaves it out.
/// </summary>
public record SpeakerQuoteDto(long QuoteAmountCents, string Currency = "EUR");

public record PostOfferMessageDto(string Body);
