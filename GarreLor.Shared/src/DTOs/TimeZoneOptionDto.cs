namespace GarreLor.Shared.DTOs;

public sealed record TimeZoneOptionDto(
    string Id,
    string DisplayName);
