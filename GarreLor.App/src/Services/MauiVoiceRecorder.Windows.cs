/*
 * Fills the voice-recorder contract on a platform without recording: availability is false,
 * permission requests resolve to false, and starting or stopping throws NotSupportedException.
 * Construction and disposal pass through empty platform hooks, and LevelChanged fires only if
 * RaiseLevel is called.
 */
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// v1 is phone-only (Android + iOS). Windows compiles and stubs out.
/// </summary>
public sealed class MauiVoiceRecorder : INativeVoiceRecorder, IAsyncDisposable
{
    public MauiVoiceRecorder()
    {
        InitPlatform();
    }

    public event Action<RecorderLevel>? LevelChanged;

    public bool IsAvailable => false;

    public Task<bool> RequestPermissionAsync() => RequestPermissionPlatformAsync();

    public Task StartAsync() => StartPlatformAsync();

    public Task<RecordedSample> StopAsync() => StopPlatformAsync();

    internal void RaiseLevel(RecorderLevel level) => LevelChanged?.Invoke(level);

    public ValueTask DisposeAsync()
    {
        DisposePlatform();
        return ValueTask.CompletedTask;
    }

    private void InitPlatform() { }

    private void DisposePlatform() { }

    private Task<bool> RequestPermissionPlatformAsync() => Task.FromResult(false);

    /// <summary>
    /// The throw happens as soon as StartAsync is called, not in a returned faulted task, so
    /// callers that skip the IsAvailable check get the exception at the call site.
    /// </summary>
    private Task StartPlatformAsync() =>
        throw new NotSupportedException("Voice recording is not supported on Windows in this version of GarreLor.");

    private Task<RecordedSample> StopPlatformAsync() =>
        throw new NotSupportedException("Voice recording is not supported on Windows in this version of GarreLor.");
}
