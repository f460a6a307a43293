using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>Speaker detail page projection.</summary>
public record SpeakerDetailDto(
    int Id,
    string Slug,
    string DisplayName,
    string? PhotoUrl,
    string Headline,
    string Bio,
    IReadOnlyList<string> Languages,
    IReadOnlyList<string> Specialties,
    long IndicativeRateCents,
    SpeakerRateModel RateModel,
    IReadOnlyList<SpeakerSampleDto> Samples);
