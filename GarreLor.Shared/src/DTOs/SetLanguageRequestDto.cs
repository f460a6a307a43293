namespace GarreLor.Shared.DTOs;

public sealed record SetLanguageRequestDto(string Language);
