#if !WINDOWS
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// The platform part of <see cref="NativeAudioEngine"/> off Windows: no native media player runs here, the app's UI
/// is served to a browser (the BlazorWebView stand-in), so the browser's audio element plays the track through the
/// shared <see cref="JsAudioEngine"/>. As in the Windows part, track and segment URLs are made absolute against the
/// API base first. A chapter stored offline (a <c>file://</c> URL), which the page's audio element may not load, is
/// handed to it as an object URL of the file's bytes; the previous one is revoked on the next load.
/// The media controls' next/previous requests have no counterpart in the browser player.
/// </summary>
public sealed partial class NativeAudioEngine
{
    private JsAudioEngine? _browserPlayer;
    private readonly IJSRuntime? _js;
    private string? _objectUrl;

    /// <summary>The container picks this constructor (the most parameters it can satisfy) in a Blazor circuit's scope.</summary>
    public NativeAudioEngine(IConfiguration config, IJSRuntime js)
    {
        _apiBase = ResolveApiBase(config["ApiBaseUrl"]);
        _browserPlayer = new JsAudioEngine(js);
        _js = js;
        InitPlatform();
    }

    private void InitPlatform()
    {
        if (_browserPlayer is null) return;
        _browserPlayer.PositionChanged += OnBrowserPosition;
        _browserPlayer.PlayStateChanged += OnBrowserPlayState;
        _browserPlayer.TrackEnded += OnBrowserEnded;
        _browserPlayer.Errored += OnBrowserError;
    }

    private void DisposePlatform()
    {
        if (_browserPlayer is null) return;
        _browserPlayer.PositionChanged -= OnBrowserPosition;
        _browserPlayer.PlayStateChanged -= OnBrowserPlayState;
        _browserPlayer.TrackEnded -= OnBrowserEnded;
        _browserPlayer.Errored -= OnBrowserError;
        _browserPlayer.DisposeAsync().AsTask().GetAwaiter().GetResult();
        _browserPlayer = null;
    }

    public async Task LoadAsync(AudioEngineTrack track)
    {
        if (_browserPlayer is null || _js is null) return;
        var url = ResolveAbsoluteUrl(track.Url, _apiBase);
        if (_objectUrl is not null) await _js.InvokeVoidAsync("garrelorDeliveryAudio.revoke", _objectUrl);
        _objectUrl = null;
        if (Uri.TryCreate(url, UriKind.Absolute, out var local) && local.IsFile)
        {
            using var streamRef = new DotNetStreamReference(File.OpenRead(local.LocalPath));
            url = _objectUrl = await _js.InvokeAsync<string>("garrelorDeliveryAudio.createObjectUrlFromStream", streamRef);
        }
        await _browserPlayer.LoadAsync(track with
        {
            Url = url,
            Segments = track.Segments?
                .Select(s => s with { Url = ResolveAbsoluteUrl(s.Url, _apiBase) })
                .ToList(),
        });
    }

    public void SetSkipAvailability(bool hasPrevious, bool hasNext) =>
        _browserPlayer?.SetSkipAvailability(hasPrevious, hasNext);

    public Task PlayAsync() => _browserPlayer?.PlayAsync() ?? Task.CompletedTask;

    public Task PauseAsync() => _browserPlayer?.PauseAsync() ?? Task.CompletedTask;

    public Task SeekAsync(double seconds) => _browserPlayer?.SeekAsync(seconds) ?? Task.CompletedTask;

    public Task StopAsync() => _browserPlayer?.StopAsync() ?? Task.CompletedTask;

    private void OnBrowserPosition(AudioEnginePosition position) => PositionChanged?.Invoke(position);

    private void OnBrowserPlayState(bool playing) => PlayStateChanged?.Invoke(playing);

    private void OnBrowserEnded() => TrackEnded?.Invoke();

    private void OnBrowserError() => Errored?.Invoke();
}
#endif
