namespace GarreLor.Shared.DTOs;

/// <summary>A single TOTP factor on the account — type and display name only, never the secret.</summary>
/// <param name="EnrolledAtUtc">When the factor was enrolled (UTC), or null when unknown.</param>
public sealed record MfaFactorDto(
    string Id,
    string Type,
    string Name,
    DateTime? EnrolledAtUtc);
