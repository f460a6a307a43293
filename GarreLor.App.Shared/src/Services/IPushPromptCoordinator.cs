/*
 * Declares a MomentReached event and a call that signals a deliberate push-prompt moment.
 */
namespace GarreLor.App.Shared.Services;

public interface IPushPromptCoordinator
{
    event System.Action<PushPromptMoment>? MomentReached;
    void SignalDeliberateMoment(PushPromptMoment moment);
}
