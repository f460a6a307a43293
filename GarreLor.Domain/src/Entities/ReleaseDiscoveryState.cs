namespace GarreLor.Domain.Entities;

/// <summary>
/// Per-source HTTP caching state for an release discovery worker (mirrors RohtextSyncState): the
/// source's conditional-request ETag, a hash of the last upstream snapshot (TV
/// air dates shift without the ETag moving), and when the source last synced.
/// One logical row per <see cref="Source"/>.
/// </summary>
public class ReleaseDiscoveryState : BaseEntity
{
    /// <summary>The source identifier (e.g. "rawg"); the unique key, one logical row each.</summary>
    public string Source { get; set; } = string.Empty;
    /// <summary>The source's ETag for conditional requests; null until first captured.</summary>
    public string? Etag { get; set; }
    /// <summary>Hash of the last upstream snapshot, for change detection; null until first stored.</summary>
    public string? LastSnapshotHash { get; set; }
    /// <summary>When the source last completed a sync; null if it never has.</summary>
    public DateTime? LastSyncUtc { get; set; }
}
