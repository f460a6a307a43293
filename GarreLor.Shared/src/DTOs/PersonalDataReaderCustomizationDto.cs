/*
 * Immutable record of a story's ornament placements, with optional dedication text, optional gift
 * links, and creation and update times.
 */
using GarreLor.Shared.DTOs.Reader;

namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataReaderCustomizationDto(
    int StoryId,
    IReadOnlyList<OrnamentPlacementDto> Placements,
    string? DedicationText,
    IReadOnlyList<GiftLinkDto>? GiftLinks,
    DateTime CreatedAt,
    DateTime UpdatedAt);
