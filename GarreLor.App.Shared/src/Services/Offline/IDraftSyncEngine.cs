/*
 * Runs a sync over the offline drafts and returns a DraftSyncReport.
 */
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.Content;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

public interface IDraftSyncEngine
{
    Task<DraftSyncReport> SyncAllAsync(CancellationToken ct = default);
}
