namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Default, non-durable stamp: the last known value is held in memory for the
/// life of the process, so a write takes effect immediately.
/// </summary>
public sealed class InMemoryAuthoringFlagStamp : IAuthoringFlagStamp
{
    /// <summary>
    /// Null means no value has been set yet in this process; it is lost on restart.
    /// </summary>
    private bool? _lastKnownEnabled;

    /// <inheritdoc />
    public bool? LastKnownEnabled => _lastKnownEnabled;

    /// <inheritdoc />
    public void Set(bool enabled) => _lastKnownEnabled = enabled;
}
