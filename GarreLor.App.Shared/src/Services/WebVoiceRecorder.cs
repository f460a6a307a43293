/*
 * Drives microphone recording in the browser through a JavaScript module that is imported lazily
 * on the first call of any public method and then reused. A failed import is logged and leaves the
 * module reference null, so each later call retries the import; permission and device listing then
 * degrade to false or empty, while start and stop throw. StartAsync hands the module a .NET
 * reference, through which the module calls OnLevel, and that is re-raised as LevelChanged.
 * StopAsync receives the audio as base64 and decodes it into a RecordedSample. DisposeAsync
 * releases the .NET reference and the module.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Web-side <see cref="INativeVoiceRecorder"/> impl. Wraps the
/// <c>./_content/GarreLor.App.Shared/js/voiceRecorder.js</c> module shipped
/// with the shared RCL's static assets, which captures audio and reports
/// level updates back through <see cref="OnLevel"/>.
///
/// All interop here is <c>InvokeVoidAsync</c> / <c>InvokeAsync&lt;T&gt;</c>
/// (async).
/// </summary>
public sealed class WebVoiceRecorder : INativeVoiceRecorder, IAsyncDisposable
{
    private const string ModulePath = "./_content/GarreLor.App.Shared/js/voiceRecorder.js";

    private readonly IJSRuntime _js;
    private readonly ILogger<WebVoiceRecorder> _logger;
    /// <summary>
    /// Null until an import succeeds.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// Created on the first StartAsync and reused for later recordings, so the module keeps calling
    /// back into this same instance.
    /// </summary>
    private DotNetObjectReference<WebVoiceRecorder>? _dotNetRef;

    /// <summary>
    /// Fires while <see cref="StartAsync()"/> is in flight, with
    /// RMS / peak-dBFS / clipping / noise-floor for the current chunk.
    /// </summary>
    public event Action<RecorderLevel>? LevelChanged;

    public WebVoiceRecorder(IJSRuntime js, ILogger<WebVoiceRecorder> logger)
    {
        _js = js;
        _logger = logger;
    }

    /// <summary>
    /// True even when the module cannot load; that only shows up later through the results of the
    /// other methods.
    /// </summary>
    public bool IsAvailable => true;

    /// <summary>
    /// Only JSException and InvalidOperationException are caught, so callers test _module for null
    /// instead of catching; any other exception propagates.
    /// </summary>
    private async Task EnsureModuleAsync()
    {
        if (_module is not null) return;
        try
        {
            _module = await _js.InvokeAsync<IJSObjectReference>(
                "import", ModulePath);
            _logger.LogDebug("WebVoiceRecorder: voiceRecorder.js module imported from {ModulePath}.", ModulePath);
        }
        catch (JSException ex)
        {
            _logger.LogWarning(ex, "WebVoiceRecorder: failed to import {ModulePath} (prerender or 404).", ModulePath);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogWarning(ex, "WebVoiceRecorder: JS interop unavailable importing {ModulePath} (prerender).", ModulePath);
        }
    }

    public async Task<bool> RequestPermissionAsync()
    {
        await EnsureModuleAsync();
        if (_module is null)
        {
            _logger.LogWarning("WebVoiceRecorder.RequestPermissionAsync: JS module unavailable — cannot request mic permission.");
            return false;
        }
        // Unlike ListInputDevicesAsync, a JS failure here is not caught and reaches the caller.
        var granted = await _module.InvokeAsync<bool>("requestPermission");
        _logger.LogInformation("WebVoiceRecorder: microphone permission {Result}.", granted ? "granted" : "denied");
        return granted;
    }

    public async Task<IReadOnlyList<AudioInputDevice>> ListInputDevicesAsync()
    {
        await EnsureModuleAsync();
        if (_module is null) return [];
        try
        {
            var raw = await _module.InvokeAsync<DevicePayload[]>("listDevices");
            _logger.LogInformation("WebVoiceRecorder: {Count} audio input device(s) enumerated.", raw.Length);
            // Maps each entry from the JS array into an AudioInputDevice, keeping the order the
            // module returned.
            return raw.Select(d => new AudioInputDevice(d.DeviceId, d.Label)).ToArray();
        }
        catch (JSException ex)
        {
            _logger.LogWarning(ex, "WebVoiceRecorder.ListInputDevicesAsync failed.");
            return [];
        }
    }

    /// <summary>
    /// A null deviceId is passed to JS as null and logged as "(default)".
    /// </summary>
    public Task StartAsync() => StartAsync(null);

    public async Task StartAsync(string? deviceId)
    {
        await EnsureModuleAsync();
        if (_module is null)
        {
            _logger.LogWarning("WebVoiceRecorder.StartAsync: JS module unavailable — recording cannot start.");
            // Throws instead of returning quietly, so callers must handle
            // InvalidOperationException when recording cannot start.
            throw new InvalidOperationException("Voice recording is unavailable in this context (JS module failed to load).");
        }
        _dotNetRef ??= DotNetObjectReference.Create(this);
        _logger.LogInformation(
            "WebVoiceRecorder: starting recording (deviceId={DeviceId}).",
            deviceId ?? "(default)");
        await _module.InvokeVoidAsync("start", _dotNetRef, deviceId);
    }

    /// <summary>
    /// JSInvokable target called by the JS module's level updates.
    /// Forwards to the C# <see cref="LevelChanged"/> event.
    /// </summary>
    [JSInvokable]
    public Task OnLevel(double rms, double peakDbfs, bool clipping, double noiseFloorDbfs)
    {
        // Handlers run synchronously inside the interop call; with no subscriber the level is
        // dropped.
        LevelChanged?.Invoke(new RecorderLevel(rms, peakDbfs, clipping, noiseFloorDbfs));
        return Task.CompletedTask;
    }

    public async Task<RecordedSample> StopAsync()
    {
        // A no-op when StartAsync already loaded the module.
        await EnsureModuleAsync();
        if (_module is null)
            throw new InvalidOperationException("JS module could not be loaded; recording is not available in this context.");
        var payload = await _module.InvokeAsync<RecorderStopPayload>("stop");

        // Malformed base64 throws FormatException, which propagates to the caller.
        var bytes = Convert.FromBase64String(payload.AudioBase64);
        _logger.LogInformation(
            "WebVoiceRecorder: stopped — bytes={Bytes} durationSec={Duration:F1} sampleRate={SampleRate} contentType={ContentType}.",
            bytes.Length, payload.DurationSeconds, payload.SampleRate, payload.ContentType);

        return new RecordedSample(
            Audio: bytes,
            ContentType: payload.ContentType,
            DurationSeconds: payload.DurationSeconds,
            SampleRate: payload.SampleRate,
            Channels: payload.Channels,
            PeakDbfs: payload.PeakDbfs,
            Rms: payload.Rms);
    }

    public async ValueTask DisposeAsync()
    {
        // Disposing the reference first stops JS from calling OnLevel on this instance during
        // teardown.
        _dotNetRef?.Dispose();
        _dotNetRef = null;
        if (_module is not null)
        {
            try { await _module.DisposeAsync(); }
            catch (JSDisconnectedException) { /* circuit gone */ }
            _module = null;
        }
    }

    /// <summary>
    /// Wire shape returned by the JS module's <c>stop()</c>. The module
    /// returns camelCase keys.
    /// </summary>
    public sealed class RecorderStopPayload
    {
        [System.Text.Json.Serialization.JsonPropertyName("audioBase64")]
        public string AudioBase64 { get; set; } = string.Empty;

        /// <summary>
        /// If the result omits contentType, deserialization keeps the audio/webm default.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("contentType")]
        public string ContentType { get; set; } = "audio/webm";

        [System.Text.Json.Serialization.JsonPropertyName("durationSeconds")]
        public double DurationSeconds { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("sampleRate")]
        public int SampleRate { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("channels")]
        public int Channels { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("peakDbfs")]
        public double PeakDbfs { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("rms")]
        public double Rms { get; set; }
    }

    /// <summary>
    /// Wire shape of each entry returned by the module's listDevices, also keyed in camelCase.
    /// </summary>
    public sealed class DevicePayload
    {
        [System.Text.Json.Serialization.JsonPropertyName("deviceId")]
        public string DeviceId { get; set; } = string.Empty;

        [System.Text.Json.Serialization.JsonPropertyName("label")]
        public string Label { get; set; } = string.Empty;
    }

}
