/*
 * Pairs a story id and slug with a list of ornament placements.
 */
namespace GarreLor.Shared.DTOs.Reader;

public sealed record ReaderGiftDto(
    int StoryId,
    string Slug,
    IReadOnlyList<OrnamentPlacementDto> Placements);
