namespace GarreLor.Shared.DTOs;

/// <summary>Body of <c>POST /api/stories/{id}/rating</c>.</summary>
/// <param name="Value">1..10.</param>
public record RateStoryRequestDto(int Value);
