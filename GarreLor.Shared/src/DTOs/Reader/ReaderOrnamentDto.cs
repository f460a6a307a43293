/*
 * Describes an ornament by its slot, name key and asset URL, with an integer sort order.
 */
namespace GarreLor.Shared.DTOs.Reader;

public sealed record ReaderOrnamentDto(
    string Id,
    string Slot,
    string NameKey,
    string AssetUrl,
    int SortOrder);
