/*
 * Holds ornament placements and gift links together with a flag named Exists.
 */
namespace GarreLor.Shared.DTOs.Reader;

public sealed record StoryCustomizationDto(
    IReadOnlyList<OrnamentPlacementDto> Placements,
    IReadOnlyList<GiftLinkDto> GiftLinks,
    bool Exists);
