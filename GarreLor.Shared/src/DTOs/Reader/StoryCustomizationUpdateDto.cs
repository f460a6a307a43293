/*
 * Holds just a list of placements, without the gift links or the Exists flag.
 */
namespace GarreLor.Shared.DTOs.Reader;

public sealed record StoryCustomizationUpdateDto(
    IReadOnlyList<OrnamentPlacementDto> Placements);
