namespace GarreLor.App.Shared.Services;

/// <summary>
/// No-op voice recorder for platforms where native recording is not available.
/// Always returns IsAvailable = false. Throws NotSupportedException on recording methods.
/// </summary>
public sealed class NoOpVoiceRecorder : INativeVoiceRecorder
{
    public bool IsAvailable => false;

    /// <summary>
    /// Never raised, because recording never starts.
    /// </summary>
    public event Action<RecorderLevel>? LevelChanged;

    public Task<bool> RequestPermissionAsync() => Task.FromResult(false);

    /// <summary>
    /// Callers should check IsAvailable first, since both recording methods always throw.
    /// </summary>
    public Task StartAsync()
        => throw new NotSupportedException("Voice recording is not supported on this platform. Use file upload instead.");

    public Task<RecordedSample> StopAsync()
        => throw new NotSupportedException("Voice recording is not supported on this platform. Use file upload instead.");
}
