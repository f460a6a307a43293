/*
 * Character and location input records: only Name is required; other fields default to null.
 */
namespace GarreLor.Shared.DTOs;

public record MainCharacterInputDto(
    string Name,
    string? Description = null,
    string? EstimatedAge = null);

public record LocationInputDto(
    string Name,
    string? Description = null);
