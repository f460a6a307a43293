/*
 * Immutable summary row for one voice offer; QuoteAmountCents and QuotedAtUtc are nullable, and
 * the amount counts whole cents of Currency.
 */
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

public record VoiceOfferSummaryDto(int Id, int StoryId, string BriefStoryTitle, int SpeakerId, string SpeakerDisplayName, VoiceOfferStatus Status, long? QuoteAmountCents, string Currency, DateTime CreatedAtUtc, DateTime? QuotedAtUtc);
