using System.Text.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The starter stories shipped in the app package (<see cref="AssetPath"/>, a JSON array of
/// <see cref="StoryDetailDto"/>). <see cref="ImportAsync"/> saves them into the offline story cache as
/// <see cref="OfflineCacheSource.Bundled"/>, so they read like any downloaded story;
/// <see cref="StarterSetRefresher"/> later keeps them current. A package without the asset imports
/// nothing.
/// </summary>
public sealed class BundledStarterSet(
    Func<string, CancellationToken, Task<Stream>> openAsset,
    IOfflineStoryCache cache,
    ILogger<BundledStarterSet> logger)
{
    public const string AssetPath = "starter-set.json";

    /// <summary>Raised after an import saved at least one story.</summary>
    public event Action? Imported;

    public async Task ImportAsync(CancellationToken ct = default)
    {
        if (!cache.IsSupported)
        {
            return;
        }

        List<StoryDetailDto>? stories;
        try
        {
            await using var stream = await openAsset(AssetPath, ct);
            stories = await JsonSerializer.DeserializeAsync<List<StoryDetailDto>>(stream, JsonSerializerOptions.Web, ct);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            logger.LogDebug("No bundled starter set ({Asset}) in the app package.", AssetPath);
            return;
        }

        if (stories is not { Count: > 0 })
        {
            return;
        }

        foreach (var story in stories)
        {
            await cache.SaveAsync(story, OfflineCacheSource.Bundled, ct);
        }

        Imported?.Invoke();
    }
}
