namespace GarreLor.Shared.DTOs;

/// <summary>
/// One resolved claim as the desktop client will see it over the wire.
/// </summary>
public sealed record ClaimDto(string Type, string Value);

/// <summary>
/// The principal's identity contract as the API resolved it, plus every claim it
/// carries, by value.
/// </summary>
public sealed record ClaimsEchoDto(
    string AuthenticationType,
    bool IsAuthenticated,
    string NameClaimType,
    string RoleClaimType,
    IReadOnlyList<ClaimDto> Claims);
