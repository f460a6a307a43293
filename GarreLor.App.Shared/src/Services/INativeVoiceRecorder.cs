using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// A finished locally-recorded take: raw audio bytes plus the samples' content type, the
/// captured duration and a level/loudness analysis.
/// </summary>
public record RecordedSample(
    byte[] Audio,
    string ContentType,
    double DurationSeconds,
    int SampleRate,
    int Channels,
    double PeakDbfs,
    double Rms);

/// <summary>
/// A live level-meter reading while recording is in progress — enough for the recorder
/// widget to draw a meter and warn the reader about clipping or a too-quiet mic before they
/// commit a take.
/// </summary>
public record RecorderLevel(
    double Rms,
    double PeakDbfs,
    bool Clipping,
    double NoiseFloorDbfs);

/// <summary>
/// One device the recorder can capture from — what
/// <see cref="INativeVoiceRecorder.ListInputDevicesAsync"/> returns. <paramref name="DeviceId"/>
/// is the platform's own identifier; pass it back to
/// <see cref="INativeVoiceRecorder.StartAsync(string)"/> to pin a capture to that exact mic
/// rather than the OS default.
/// </summary>
public record AudioInputDevice(string DeviceId, string Label);

/// <summary>
/// One shared recording capability for chapter voice-over, implemented per platform.
/// </summary>
public interface INativeVoiceRecorder
{
    /// <summary>
    /// Reports whether this platform's backend can record at all; callers should check it before
    /// asking for permission or starting a take.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Resolves to false when the user declines microphone access; starting a take after a false
    /// result is not expected to capture audio.
    /// </summary>
    Task<bool> RequestPermissionAsync();

    /// <summary>
    /// Captures from the OS default input device; the device-pinning overload below falls back to
    /// this when a backend cannot select a device.
    /// </summary>
    Task StartAsync();

    /// <summary>
    /// Starts recording, optionally pinned to a specific input device — pass a
    /// <see cref="AudioInputDevice.DeviceId"/> returned by <see cref="ListInputDevicesAsync"/>.
    /// </summary>
    /// <remarks>
    /// Has a default interface implementation that delegates to
    /// <see cref="StartAsync()"/>, ignoring the device — so a backend that can't honour a
    /// specific device doesn't have to change any code to stay compatible: the method exists
    /// and behaves exactly like the parameterless overload, it just can't pin a device.
    /// </remarks>
    Task StartAsync(string deviceId) => StartAsync();

    /// <summary>
    /// Ends the current take and hands back the whole recording with its duration, format and level
    /// analysis; level readings stop arriving once the take ends.
    /// </summary>
    Task<RecordedSample> StopAsync();

    /// <summary>
    /// Raised while recording with a fresh level reading.
    /// </summary>
    event Action<RecorderLevel>? LevelChanged;

    /// <summary>
    /// Lists the available audio input (microphone) devices. Default implementation returns
    /// an empty list so a backend that doesn't support device selection still satisfies the
    /// interface (callers just see "no devices" rather than a compile error).
    /// </summary>
    Task<IReadOnlyList<AudioInputDevice>> ListInputDevicesAsync()
        => Task.FromResult<IReadOnlyList<AudioInputDevice>>(Array.Empty<AudioInputDevice>());
}
