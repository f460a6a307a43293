using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Composes the Home screen's offline fallback from the story cache.
///
/// <para>When Home has to go offline, the cached stories are projected onto
/// list cards and handed back as the shelf. Nothing that is curated by the
/// server can be rebuilt from the cache, so the shelf holds cached stories
/// only.</para>
///
/// <para>This type owns only the fallback <em>policy</em>. It does not call the
/// network or hold any UI state: the calling screen still drives loading and
/// renders the error state.</para>
/// </summary>
public sealed class OfflineHomeShelf
{
    private readonly IOfflineStoryCache _cache;
    private readonly IConnectivityState _connectivity;
    private readonly ILogger<OfflineHomeShelf> _logger;

    public OfflineHomeShelf(
        IOfflineStoryCache cache,
        IConnectivityState connectivity,
        ILogger<OfflineHomeShelf>? logger = null)
    {
        _cache = cache;
        _connectivity = connectivity;
        _logger = logger ?? NullLogger<OfflineHomeShelf>.Instance;
    }

    /// <summary>
    /// True when Home should resolve its shelf from the cache rather than attempt
    /// a live load — i.e. the cache is usable and connectivity reports offline.
    /// <para>A connectivity probe that faults is logged and treated as "attempt
    /// the live load", so Home never waits on a probe that cannot run.</para>
    /// </summary>
    public async Task<bool> ShouldSkipLiveLoadAsync(CancellationToken ct = default)
    {
        // Without an offline cache there is nothing to fall back to, so Home always attempts the
        // live load here.
        if (!_cache.IsSupported)
        {
            return false;
        }

        try
        {
            // The connectivity signal is seeded before it is read, so IsOnline below reflects a
            // probe rather than an unset default.
            await _connectivity.InitializeAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            _logger.LogWarning(ex, "Could not seed the connectivity signal; attempting the live home load anyway.");
            return false;
        }

        // Skips the live load only when the probe ran and reports offline; a probe that never ran
        // has already returned false above.
        return !_connectivity.IsOnline;
    }

    /// <summary>
    /// Resolves Home's offline fallback.
    ///
    /// <para>The shelf is used when the device is offline, or when the caller's
    /// live load faulted. When neither holds the caller loads live as it always
    /// has.</para>
    /// </summary>
    /// <param name="liveLoadFailed">Whether the caller's live Home requests faulted.</param>
    public async Task<OfflineHomeShelfResult> LoadAsync(bool liveLoadFailed, CancellationToken ct = default)
    {
        if (!_cache.IsSupported)
        {
            // No offline cache on this platform: never take the offline branch.
            return new OfflineHomeShelfResult(false, Array.Empty<StoryDto>());
        }

        // Online with a successful live load means the caller keeps its live result, so the shelf
        // stays empty and unused.
        if (_connectivity.IsOnline && !liveLoadFailed)
        {
            return new OfflineHomeShelfResult(false, Array.Empty<StoryDto>());
        }

        try
        {
            IReadOnlyList<StoryDetailDto> cached = await _cache.ListCachedAsync(ct).ConfigureAwait(false);
            // The shelf holds cached stories only, projected onto cards; an empty cache yields an
            // empty shelf that is still used.
            return new OfflineHomeShelfResult(true,
                cached.Select(ToCard).ToList());
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // A failed read yields an empty shelf rather than throwing out of Home.
            _logger.LogWarning(ex, "Offline home shelf could not read the cache; rendering it empty.");
            // A failed cache read still reports the shelf as used, so Home shows an empty offline
            // shelf rather than attempting a live render.
            return new OfflineHomeShelfResult(true, Array.Empty<StoryDto>());
        }
    }

    /// <summary>
    /// Projects a cached, full <see cref="StoryDetailDto"/> onto the list-card
    /// shape the story-card components render.
    /// </summary>
    internal static StoryDto ToCard(StoryDetailDto story) => new(
        Id: story.Id,
        Title: story.Title,
        Slug: story.Slug,
        AuthorName: story.AuthorName,
        AuthorId: story.AuthorId,
        CoverUrl: story.CoverUrl,
        Description: story.Description,
        Category: story.Category,
        Rating: story.Rating,
        ReviewCount: story.ReviewCount,
        ChapterCount: story.ChapterCount,
        PublishedDate: story.PublishedDate,
        IsComplete: story.IsComplete,
        Language: story.Language,
        MinAge: story.MinAge,
        AuthorSlug: story.AuthorSlug,
        CommentCount: 0,
        false,
        false)
    {
        HasAudio = story.HasAudio
    };
}
