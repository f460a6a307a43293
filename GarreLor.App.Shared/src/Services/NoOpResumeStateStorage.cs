namespace GarreLor.App.Shared.Services;

/// <summary>
/// No-op resume storage for browser builds: reads return null and writes and deletes are dropped.
/// Native builds register a persistent implementation.
/// </summary>
public sealed class NoOpResumeStateStorage : IResumeStateStorage
{
    /// <summary>
    /// Always null, so callers always start without saved resume state.
    /// </summary>
    public string? Read() => null;

    public void Write(string json)
    {
    }

    public void Delete()
    {
    }
}
