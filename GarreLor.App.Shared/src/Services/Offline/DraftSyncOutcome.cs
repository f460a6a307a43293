/*
 * Result of syncing a draft: ok, synced, deferred, conflicted or failed.
 */
namespace GarreLor.App.Shared.Services.Offline;

public enum DraftSyncOutcome
{
    Ok,
    Synced,
    Deferred,
    Conflicted,
    Failed,
}
