namespace GarreLor.Domain.Entities;

/// <summary>
/// Singleton row (Id = 1) holding the Rohtext live-feed cursor.
/// Active polling is frozen (warm cache, never deleted); this row is the
/// restart anchor in case polling resumes later. Semantics match the
/// Gutendex feed's update state.
/// </summary>
public class RohtextSyncState
{
    /// <summary>Always 1; singleton.</summary>
    public int Id { get; set; } = 1;

    /// <summary>ETag returned by the upstream; passed on conditional GETs as If-None-Match.</summary>
    public string? Etag { get; set; }

    /// <summary>Deterministic validation snapshot (sorted ids with per-field timestamps) of the latest processed limits.json.</summary>
    public string? LastSnapshotJson { get; set; }

    /// <summary>Last successful sync wall-clock time.</summary>
    public DateTime? LastSyncUtc { get; set; }
}
