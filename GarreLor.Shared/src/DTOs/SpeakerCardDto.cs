using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>Catalogue/card-level speaker projection.</summary>
public record SpeakerCardDto(
    int Id,
    string Slug,
    string DisplayName,
    string? PhotoUrl,
    string Headline,
    string Bio,
    IReadOnlyList<string> Languages,
    IReadOnlyList<string> Specialties,
    long IndicativeRateCents,
    SpeakerRateModel RateModel);
