using Microsoft.Extensions.Configuration;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// Platform implementation of <see cref="IAudioEngine"/>. State + events live here; the
/// platform behaviour is in the Windows partial, which wires the system media transport controls.
///
/// Events fire on the main thread.
/// </summary>
public sealed partial class NativeAudioEngine : IAudioEngine, IAsyncDisposable
{
    private string _apiBase = string.Empty;
    private AudioEngineTrack? _lastTrack;

    public NativeAudioEngine(IConfiguration config)
    {
        // Both ApiBaseUrl and InitPlatform are resolved here, so _apiBase is already set before
        // any segment URL is resolved.
        _apiBase = ResolveApiBase(config["ApiBaseUrl"]);
        InitPlatform();
    }

    public event Action<AudioEnginePosition>? PositionChanged;
    public event Action<bool>? PlayStateChanged;
    public event Action? TrackEnded;
    public event Action? Errored;
    public event Action? NextRequested;
    public event Action? PreviousRequested;

    static string ResolveApiBase(string? configured)
    {
        // Used when ApiBaseUrl is blank, "-" or "__UNSET__", which lets a placeholder config value
        // mean "not set".
        const string fallback = "https://api.audio-stories.example";
        if (string.IsNullOrWhiteSpace(configured) || configured == "-" || configured == "__UNSET__")
            return fallback;
        return configured.TrimEnd('/');
    }

    internal static string ResolveAbsoluteUrl(string relativeOrAbsolute, string apiBase) =>
        AudioTrackUrlMapper.Resolve(relativeOrAbsolute, apiBase);

    public ValueTask DisposeAsync()
    {
        // There is no other cleanup, so disposal is exactly the platform teardown.
        DisposePlatform();
        return ValueTask.CompletedTask;
    }
}
