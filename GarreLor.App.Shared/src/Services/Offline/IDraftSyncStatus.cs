/*
 * Failed draft-sync count fed by Record(report), with Dismiss and a Changed event.
 */
namespace GarreLor.App.Shared.Services.Offline;

public interface IDraftSyncStatus
{
    int FailedCount { get; }
    event Action? Changed;
    void Record(DraftSyncReport report);
    void Dismiss();
}
