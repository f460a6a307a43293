namespace GarreLor.Shared.DTOs;

/// <summary>
/// One processed variant of a sample, with its audio and level measurements.
/// <see cref="Error"/> describes why the variant could not be produced, if it could not.
/// </summary>
public record VoiceSampleLabVariantDto(
    string Name,
    string AudioBase64,
    string ContentType,
    double DurationSeconds,
    double PeakDbfs,
    double RmsDbfs,
    double NoiseFloorDbfs,
    double SnrDb,
    string Error);

/// <summary>
/// Voice Lab comparison result: the original sample versus the same sample after ffmpeg denoising,
/// after ElevenLabs voice-isolation, and after both chained.
/// </summary>
public record VoiceSampleLabResultDto(
    VoiceSampleLabVariantDto Original,
    VoiceSampleLabVariantDto FfmpegDenoised,
    VoiceSampleLabVariantDto ElevenLabsIsolated,
    VoiceSampleLabVariantDto ChainedDenoiseIsolated);
