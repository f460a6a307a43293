/*
 * Plain data records for a story's audio: a StoryAudioDto holds its tracks, and each track may
 * hold timed segments.
 */
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

public record StoryAudioSegmentDto(
    int Index,
    string Url,
    double DurationSeconds,
    int CharStart,
    int CharEnd);

/// <summary>
/// Segments and FallbackMp3Url are nullable, so a track can carry neither.
/// </summary>
public record StoryAudioTrackDto(
    int ChapterId,
    int OrderIndex,
    string BlobUrl,
    double DurationSeconds,
    StoryAudioTrackStatus Status,
    string? ErrorMessage,
    double TotalDurationSeconds,
    string? FallbackMp3Url,
    IReadOnlyList<StoryAudioSegmentDto>? Segments);

public record StoryAudioDto(
    int StoryId,
    string VoiceName,
    StoryAudioProvider Provider,
    string? Model,
    StoryAudioStatus Status,
    string? ErrorMessage,
    IReadOnlyList<StoryAudioTrackDto> Tracks)
{
    /// <summary>
    /// Id is not a constructor parameter, so it is set by an object initializer and stays 0 if left
    /// out.
    /// </summary>
    public int Id { get; init; }
}

/// <summary>
/// A request that names only a voice gets AzureSpeech as Provider and a null Model.
/// </summary>
public record EnableAudioRequestDto(
    string VoiceName,
    StoryAudioProvider Provider = StoryAudioProvider.AzureSpeech,
    string? Model = null);
