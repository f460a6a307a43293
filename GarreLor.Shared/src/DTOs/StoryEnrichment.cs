namespace GarreLor.Shared.DTOs;

/// <summary>
/// A story's place, for the per-story places list.
/// </summary>
public record LocationDto(
    int Id,
    string Name,
    string? Description = null);

/// <summary>
/// The story's chosen main character.
/// </summary>
public record MainCharacterDto(
    int Id,
    string Name,
    string? Description = null,
    string? EstimatedAge = null);
