namespace GarreLor.App.Shared.Services;

/// <summary>
/// No-op default. Used by tests and any call site that constructs a
/// <see cref="PushPromptService"/> directly without a real coordinator.
/// </summary>
public sealed class NullPushPromptCoordinator : IPushPromptCoordinator
{
    public event System.Action<PushPromptMoment>? MomentReached
    {
        // Handlers are discarded, so subscribers are never called and need no unsubscribe.
        add { }
        remove { }
    }

    public void SignalDeliberateMoment(PushPromptMoment moment) { }
}
