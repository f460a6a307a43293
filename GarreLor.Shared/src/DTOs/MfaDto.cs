/*
 * Immutable records carrying MFA enabled and exempt flags, factors, and a recovery code.
 */
namespace GarreLor.Shared.DTOs;

public sealed record MfaStatusDto(
    bool Enabled,
    bool Exempt,
    IReadOnlyList<MfaFactorDto> Factors);

public sealed record RecoveryCodeDto(string Code);
