/*
 * Places an ornament in a named slot with text; font, size, color and mode ids are optional and
 * default to null.
 */
namespace GarreLor.Shared.DTOs.Reader;

public sealed record OrnamentPlacementDto(
    string Slot,
    string OrnamentId,
    string Text,
    string? FontId  = null,
    string? SizeId  = null,
    string? ColorId = null,
    string? ModeId  = null);
