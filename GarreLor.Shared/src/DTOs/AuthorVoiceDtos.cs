/*
 * Immutable records that carry author voice data: voice listings, recording statistics, voice and
 * consent status, recording submission results, rename and consent requests, and demo links.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// Status and ReRecordStatus are plain strings, so nothing in the type limits which values they
/// hold.
/// </summary>
public record AuthorVoiceDto(
    int Id,
    string Name,
    string Status,
    string Language,
    bool HasDemo,
    bool IsDefault,
    string ReRecordStatus);

public sealed record RenameVoiceRequest(string Name);

public record VoiceSampleStats(
    double DurationSeconds,
    int SampleRate,
    int Channels,
    double PeakDbfs,
    double Rms);

public record AuthorVoiceStatusDto(
    string Status,
    string Language,
    DateTime? ConsentAcceptedAtUtc,
    bool HasDemo,
    string ReRecordStatus,
    int ConsentTextVersion);

public record SubmitRecordingResultDto(
    bool Accepted,
    string[] Reasons,
    string Status);

public sealed record AcceptVoiceConsentRequest(int ConsentVersion);

public sealed record VoiceDemoUrlDto(string Url);
