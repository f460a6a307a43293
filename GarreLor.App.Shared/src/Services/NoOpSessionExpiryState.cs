namespace GarreLor.App.Shared.Services;

/// <summary>
/// No-op implementation of <see cref="ISessionExpiryState"/>: nothing is
/// ever marked expired and no expiry events are raised.
/// </summary>
public sealed class NoOpSessionExpiryState : ISessionExpiryState
{
    public void MarkExpired(string sub) { }

    public bool IsExpired(string sub) => false;

    public void Clear(string sub) { }

    public event Action<string>? Expired
    {
        // Subscriptions are dropped, matching that nothing ever expires here.
        add { }
        remove { }
    }
}
