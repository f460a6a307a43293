/*
 * Immutable record of an earned trophy: its code, name, earn time and credits awarded.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataTrophyDto(string Code, string Name, DateTime EarnedAt, int CreditsAwarded);
