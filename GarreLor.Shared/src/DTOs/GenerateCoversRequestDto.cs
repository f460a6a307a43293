namespace GarreLor.Shared.DTOs;

/// <summary>Request pro generování obalů.</summary>
public record GenerateCoversRequestDto(
    string Tone,
    string Refinement,
    bool UseCategoryContext = false,
    string? CustomText = null,
    bool? UseDescription = null,
    bool Transparent = false,
    bool ComposeFullCover = false);
