/*
 * Immutable record pairing a cover design revision's JSON document with its UTC creation time.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataStoryCoverDesignRevisionDto(
    string DocumentJson,
    DateTime CreatedAtUtc);
