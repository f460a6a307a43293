using System.IO;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// One upload's worth of narrator-voice delivery for a chapter: the recorded content, its
/// file name and its duration. <see cref="DurationSeconds"/> is carried independently here,
/// separate from the recorded bytes themselves.
/// </summary>
public sealed record VoiceDeliveryUpload(
    int ChapterId,
    Stream Content,
    string FileName,
    double DurationSeconds);
