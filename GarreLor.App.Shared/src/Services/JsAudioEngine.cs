/*
 * Bridges playback commands to the garreLorAudioPlayer browser script and turns its callbacks into
 * .NET events. Every command first runs EnsureJsAsync, which registers this object with the script
 * through init. If init fails, the command does nothing, and init is tried again on the next
 * command. The script calls the JSInvokable methods, which raise the matching events. DisposeAsync
 * releases the object reference.
 */
using System.Linq;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services;

public sealed class JsAudioEngine : IAudioEngine, IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private DotNetObjectReference<JsAudioEngine>? _selfRef;
    /// <summary>
    /// Set only after init succeeds; once it is true, init is never called again for this instance.
    /// </summary>
    private bool _jsReady;

    public JsAudioEngine(IJSRuntime js)
    {
        _js = js;
    }

    public event Action<AudioEnginePosition>? PositionChanged;
    public event Action<bool>? PlayStateChanged;
    public event Action? TrackEnded;
    public event Action? Errored;
    public event Action? NextRequested;
    public event Action? PreviousRequested;

    private async Task EnsureJsAsync()
    {
        if (_jsReady) return;

        // The reference is created once and reused across failed init retries.
        if (_selfRef is null)
        {
            _selfRef = DotNetObjectReference.Create(this);
        }

        try
        {
            await _js.InvokeVoidAsync("garreLorAudioPlayer.init", _selfRef);
            _jsReady = true;
        }
        catch (JSException)
        {
            // Player script failed to initialise; stay not ready and retry on the next call.
        }
        catch (InvalidOperationException)
        {
            // JS interop is not available yet (e.g. during prerender).
        }
    }

    public async Task LoadAsync(AudioEngineTrack track)
    {
        await EnsureJsAsync();
        if (!_jsReady) return;

        // A track with one or more segments is sent as a queue of {Url, DurationSeconds} objects
        // plus the track URL. A null or empty Segments list falls back to loading the single URL.
        if (track.Segments is { Count: > 0 })
        {
            var segments = track.Segments
                .Select(s => new { s.Url, s.DurationSeconds })
                .ToArray();
            await _js.InvokeVoidAsync("garreLorAudioPlayer.loadQueue", segments, track.Url);
        }
        else
        {
            await _js.InvokeVoidAsync("garreLorAudioPlayer.load", track.Url);
        }
    }

    public async Task PlayAsync()
    {
        await EnsureJsAsync();
        if (_jsReady)
        {
            await _js.InvokeVoidAsync("garreLorAudioPlayer.play");
        }
    }

    public async Task PauseAsync()
    {
        await EnsureJsAsync();
        if (_jsReady)
        {
            await _js.InvokeVoidAsync("garreLorAudioPlayer.pause");
        }
    }

    public async Task SeekAsync(double seconds)
    {
        await EnsureJsAsync();
        if (_jsReady)
        {
            await _js.InvokeVoidAsync("garreLorAudioPlayer.seek", seconds);
        }
    }

    public async Task StopAsync()
    {
        await EnsureJsAsync();
        if (_jsReady)
        {
            await _js.InvokeVoidAsync("garreLorAudioPlayer.stop");
        }
    }

    /// <summary>
    /// Called by the script; wraps the two values into an AudioEnginePosition for PositionChanged
    /// subscribers.
    /// </summary>
    [JSInvokable]
    public Task OnTimeUpdate(double position, double duration)
    {
        PositionChanged?.Invoke(new AudioEnginePosition(position, duration));
        return Task.CompletedTask;
    }

    [JSInvokable]
    public Task OnTrackEnded()
    {
        TrackEnded?.Invoke();
        return Task.CompletedTask;
    }

    [JSInvokable]
    public Task OnPlayStateChanged(bool isPlaying)
    {
        PlayStateChanged?.Invoke(isPlaying);
        return Task.CompletedTask;
    }

    [JSInvokable]
    public Task OnError()
    {
        Errored?.Invoke();
        return Task.CompletedTask;
    }

    public void SetSkipAvailability(bool hasPrevious, bool hasNext)
    {
    }

    public ValueTask DisposeAsync()
    {
        // Makes no JS call; only the object reference is released, so the script can no longer
        // invoke this instance.
        _selfRef?.Dispose();
        return ValueTask.CompletedTask;
    }
}
