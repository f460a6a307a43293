namespace GarreLor.Shared.DTOs;

public record UnreadCountDto(int Count);
