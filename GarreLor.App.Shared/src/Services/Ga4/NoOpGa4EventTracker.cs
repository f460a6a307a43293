namespace GarreLor.App.Shared.Services.Ga4;

/// <summary>
/// A deep tracker that sends nothing.
/// </summary>
public sealed class NoOpGa4EventTracker : IGa4EventTracker
{
    /// <inheritdoc />
    public Task TrackAsync(
        string eventName,
        IReadOnlyDictionary<string, object?>? parameters = null,
        string? dedupeKey = null)
    {
        // Returns a completed task so callers can await it with no null checks and nothing leaves
        // the device.
        return Task.CompletedTask;
    }
}
