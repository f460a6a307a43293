/*
 * Saves a story's cover from a URL, resolves a possibly null local reference to it, and releases
 * it by story id.
 */
using GarreLor.App.Shared.Services;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.Media;

namespace GarreLor.App.Shared.Services.Offline;

public interface IOfflineCoverStore
{
    Task SaveCoverAsync(int storyId, string coverUrl, CancellationToken ct = default);
    Task<string?> TryResolveAsync(int storyId, CancellationToken ct = default);
    ValueTask ReleaseAsync(int storyId);
}
