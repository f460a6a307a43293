namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The server stamp an offline draft was last known to match (its baseline): <see cref="DraftSyncPlanner"/>
/// calls the server copy changed only when its <c>UpdatedAt</c> is later than this.
/// </summary>
public static class DraftSyncBaseline
{
    /// <summary>
    /// The server's <c>UpdatedAt</c> as a baseline. Server stamps are UTC: an unspecified kind is read as UTC,
    /// a local one converted, as the planner compares them.
    /// </summary>
    public static DateTimeOffset FromServerStamp(DateTime stamp) => new(stamp.Kind switch
    {
        DateTimeKind.Utc => stamp,
        DateTimeKind.Local => stamp.ToUniversalTime(),
        _ => DateTime.SpecifyKind(stamp, DateTimeKind.Utc),
    });

    /// <summary>
    /// The baseline to store with a local save: a save marked <see cref="GarreLor.Offline.Abstractions.DraftSyncState.Synced"/>
    /// holds exactly the server copy stamped <paramref name="serverUpdatedAt"/>, so that stamp becomes the baseline;
    /// any other save (local edits), or one without a stamp, keeps the <paramref name="existingBaseline"/>.
    /// </summary>
    public static DateTimeOffset? ForSave(
        GarreLor.Offline.Abstractions.DraftSyncState syncState,
        DateTime? serverUpdatedAt,
        DateTimeOffset? existingBaseline) =>
        syncState == GarreLor.Offline.Abstractions.DraftSyncState.Synced && serverUpdatedAt is DateTime stamp
            ? FromServerStamp(stamp)
            : existingBaseline;
}
