using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Composes the existing story-detail API read with the offline cache behind
/// one seam, so the reader never has a reason to know which it talked to.
/// </summary>
public sealed class OfflineStoryLoader
{
    private readonly IGarreLorApiClient _api;
    private readonly IOfflineStoryCache _cache;
    private readonly IOfflineCoverStore _coverStore;
    private readonly ILogger<OfflineStoryLoader> _logger;

    public OfflineStoryLoader(
        IGarreLorApiClient api,
        IOfflineStoryCache cache,
        IOfflineCoverStore coverStore,
        ILogger<OfflineStoryLoader>? logger = null)
    {
        _api = api;
        _cache = cache;
        _coverStore = coverStore;
        _logger = logger ?? NullLogger<OfflineStoryLoader>.Instance;
    }

    /// <summary>
    /// Loads a story for the reader: from the API when reachable, from the
    /// offline cache when not.
    ///
    /// <para><paramref name="versionNumber"/> is threaded through untouched and
    /// two things depend on that: the API call must receive it, and the cache
    /// write must be <i>skipped</i> when a version is pinned, since the cache
    /// only ever holds the current story.</para>
    /// </summary>
    public async Task<StoryLoadResult> LoadAsync(
        int? id,
        string? slug,
        int? versionNumber,
        CancellationToken ct = default)
    {
        StoryDetailDto? story;
        try
        {
            // Only transient network failures fall back to the cache; any other exception, or a
            // cancelled load, propagates to the caller.
            story = await FetchAsync(id, slug, versionNumber, ct);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested && TransientNetworkFailure.IsTransient(ex))
        {
            return await ServeFromCacheAsync(id, slug, versionNumber, ex, ct);
        }

        // A null from the API is treated as a confirmed not-found rather than a network fault.
        if (story is null)
        {
            // A genuine not-found is authoritative, so this path is allowed to
            // drop a cached copy; a missing pinned version says nothing of the current story.
            await EvictQuietlyAsync(versionNumber is null ? id : null, ct);
            return new StoryLoadResult(null, FromCache: false, WasOffline: false);
        }

        await SaveQuietlyAsync(story, versionNumber, ct);
        return new StoryLoadResult(story, FromCache: false, WasOffline: false);
    }

    private Task<StoryDetailDto?> FetchAsync(int? id, string? slug, int? versionNumber, CancellationToken ct)
    {
        // The slug takes precedence over the id whenever both are supplied.
        if (!string.IsNullOrWhiteSpace(slug) && versionNumber is not null)
        {
            return _api.GetStoryBySlugAndVersionAsync(slug!, versionNumber.Value, ct);
        }

        if (!string.IsNullOrWhiteSpace(slug))
        {
            return _api.GetStoryBySlugAsync(slug!, ct);
        }

        // Only the slug route serves a pinned version, so an id alone is resolved to its slug first.
        if (versionNumber is not null)
        {
            return FetchPinnedByIdAsync(id ?? 0, versionNumber.Value, ct);
        }

        // A missing id is sent as 0 rather than skipping the request.
        return _api.GetStoryAsync(id ?? 0, ct);
    }

    private async Task<StoryDetailDto?> FetchPinnedByIdAsync(int id, int versionNumber, CancellationToken ct)
    {
        var current = await _api.GetStoryAsync(id, ct);
        return current is null ? null : await _api.GetStoryBySlugAndVersionAsync(current.Slug, versionNumber, ct);
    }

    private async Task<StoryLoadResult> ServeFromCacheAsync(
        int? id,
        string? slug,
        int? versionNumber,
        Exception cause,
        CancellationToken ct)
    {
        // A pinned read cannot be answered from a cache that only ever holds the
        // current story. Reported as a miss instead.
        if (versionNumber is not null || !_cache.IsSupported)
        {
            _logger.LogInformation(cause,
                "Story load failed offline and no cache lookup is permitted (id={Id} slug={Slug} version={Version} cacheSupported={Supported}).",
                id, slug, versionNumber, _cache.IsSupported);
            return new StoryLoadResult(null, FromCache: false, WasOffline: true);
        }

        StoryDetailDto? cached;
        try
        {
            cached = await _cache.TryGetAsync(id, slug, ct);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            _logger.LogWarning(ex, "Offline cache read failed (id={Id} slug={Slug}).", id, slug);
            return new StoryLoadResult(null, FromCache: false, WasOffline: true);
        }

        _logger.LogInformation(cause,
            "Story load fell back to the offline cache (id={Id} slug={Slug} hit={Hit}).",
            id, slug, cached is not null);
        // A miss reports Story null with WasOffline true, which callers must read as "not
        // available offline", not "not found".
        return new StoryLoadResult(cached, FromCache: cached is not null, WasOffline: true);
    }

    private async Task SaveQuietlyAsync(StoryDetailDto story, int? versionNumber, CancellationToken ct)
    {
        // Pinned-version reads are never cached, so the cache holds only the current story.
        if (!_cache.IsSupported || versionNumber is not null)
        {
            return;
        }

        try
        {
            await _cache.SaveAsync(story, OfflineCacheSource.Auto, ct);

            // The cover is saved under its own key alongside the story.
            await _coverStore.SaveCoverAsync(story.Id, story.CoverUrl, ct);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            _logger.LogWarning(ex, "Offline cache write failed for story {StoryId}.", story.Id);
        }
    }

    private async Task EvictQuietlyAsync(int? id, CancellationToken ct)
    {
        // Ids of zero or below are never evicted, which covers the id ?? 0 fallback used by
        // FetchAsync.
        if (!_cache.IsSupported || id is null or <= 0)
        {
            return;
        }

        try
        {
            await _cache.EvictAsync(id.Value, ct);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            _logger.LogWarning(ex, "Offline cache eviction failed for story {StoryId}.", id.Value);
        }
    }
}
