/*
 * Carries a service's name, version string and the time it booted, compared by value.
 */
namespace GarreLor.Shared.DTOs;

public sealed record ServiceVersionDto(string ServiceName, string Version, DateTime BootedAtUtc);
