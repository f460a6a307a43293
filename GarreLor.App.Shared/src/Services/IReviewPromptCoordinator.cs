/*
 * Review-prompt coordination: note session starts, errors and positive triggers, and open a manual
 * review when ManualReviewAvailable is set.
 */
namespace GarreLor.App.Shared.Services;

public interface IReviewPromptCoordinator
{
    bool ManualReviewAvailable { get; }
    Task OpenManualReviewAsync(CancellationToken ct = default);
    void NoteError();
    Task NoteSessionStartAsync(CancellationToken ct = default);
    Task SignalPositiveEventAsync(ReviewTrigger trigger, CancellationToken ct = default);
}
