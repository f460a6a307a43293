namespace GarreLor.Shared.DTOs;

public record UpdateAuthorBioDto(string Bio);
