namespace GarreLor.App.Shared.Services;

/// <summary>
/// Snapshot returned by
/// <see cref="IReadingProgressSyncCoordinator.SyncNowAsync"/> after a drain
/// attempt.
/// </summary>
/// <param name="PendingBefore">
/// Number of local pending progress writes at the moment the drain attempt
/// started.
/// </param>
/// <param name="PendingAfter">
/// Number of pending writes left after the drain attempt returned.
/// <c>0</c> indicates a clean drain.
/// </param>
public sealed record ReadingProgressSyncResult(int PendingBefore, int PendingAfter);
