namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Default <see cref="IDraftSyncEngine"/>: nothing to sync and no failure to
/// report. Hosts with offline storage register a real engine instead.
/// </summary>
public sealed class NoOpDraftSyncEngine : IDraftSyncEngine
{
    /// <inheritdoc />
    public Task<DraftSyncReport> SyncAllAsync(CancellationToken ct = default)
        => Task.FromResult(new DraftSyncReport(Array.Empty<DraftSyncItem>()));
}
