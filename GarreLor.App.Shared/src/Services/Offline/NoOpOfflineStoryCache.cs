using GarreLor.Shared.DTOs;
using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services.Offline
{
    /// <summary>
    /// Default compile-safe shared implementation. Used when the
    /// host has not registered a platform cache and on Web/MAUI
    /// builds where there is no on-disk store. Every method returns
    /// a safe empty / null / no-op result so the consumer code path
    /// stays linear and platform-agnostic.
    ///
    /// <para>
    /// Lets shared pages like `/Story/{id}` do
    /// `OfflineCache?.TryGetAsync(...)` without an `#if WINDOWS`
    /// gate around the call site - on the platforms where there
    /// is no platform implementation, this is a no-op.
    /// </para>
    /// </summary>
    public sealed class NoOpOfflineStoryCache : IOfflineStoryCache
    {
        /// <summary>No platform implementation registered.</summary>
        public bool IsSupported => false;

        /// <summary>
        /// Always a miss for any id or slug, so callers fall through to their network fetch path.
        /// </summary>
        public Task<StoryDetailDto?> TryGetAsync(int? id, string? slug, CancellationToken ct = default)
            => Task.FromResult<StoryDetailDto?>(null);

        /// <summary>
        /// Discards the story; a later TryGetAsync still returns null for it.
        /// </summary>
        public Task SaveAsync(StoryDetailDto story, OfflineCacheSource source, CancellationToken ct = default)
            => Task.CompletedTask;

        /// <summary>
        /// Evicting or purging nothing succeeds immediately, so cleanup flows need no platform
        /// check.
        /// </summary>
        public Task EvictAsync(int storyId, CancellationToken ct = default)
            => Task.CompletedTask;

        public Task PurgeAllAsync(CancellationToken ct = default)
            => Task.CompletedTask;

        /// <summary>
        /// Null means no recorded source, consistent with the cache never holding anything.
        /// </summary>
        public Task<OfflineCacheSource?> TryGetSourceAsync(int storyId, CancellationToken ct = default)
            => Task.FromResult<OfflineCacheSource?>(null);

        /// <summary>
        /// Returns a fresh empty list rather than null so callers can enumerate without a null
        /// check.
        /// </summary>
        public Task<IReadOnlyList<StoryDetailDto>> ListDownloadedAsync(CancellationToken ct = default)
            => Task.FromResult<IReadOnlyList<StoryDetailDto>>(Array.Empty<StoryDetailDto>());

        public Task<IReadOnlyList<int>> ListBundledIdsAsync(CancellationToken ct = default)
            => Task.FromResult<IReadOnlyList<int>>(Array.Empty<int>());

        public Task<IReadOnlyList<StoryDetailDto>> ListCachedAsync(CancellationToken ct = default)
            => Task.FromResult<IReadOnlyList<StoryDetailDto>>(Array.Empty<StoryDetailDto>());
    }
}
