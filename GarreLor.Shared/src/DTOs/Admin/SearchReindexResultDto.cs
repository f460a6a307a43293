namespace GarreLor.Shared.DTOs.Admin;

/// <summary>Result returned by the admin re-index endpoint.</summary>
/// <param name="Indexed">Number of stories that were indexed.</param>
public sealed record SearchReindexResultDto(int Indexed);
