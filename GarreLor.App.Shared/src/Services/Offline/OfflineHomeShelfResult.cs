/*
 * Pairs a Show flag with the StoryDto list it applies to.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

public readonly record struct OfflineHomeShelfResult(
    bool Show,
    IReadOnlyList<StoryDto> Stories);
