namespace GarreLor.Shared.DTOs;

public sealed record SetTimeZoneRequestDto(string TimeZoneId, bool OnlyIfUnset = false);
