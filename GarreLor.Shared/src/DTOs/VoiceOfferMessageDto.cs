/*
 * Immutable record of one voice offer message: sender role, display name, body and UTC creation
 * time.
 */
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

public record VoiceOfferMessageDto(int Id, VoiceOfferMessageRole SenderRole, string SenderDisplayName, string Body, DateTime CreatedAtUtc);
