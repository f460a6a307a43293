/*
 * Declares positional records that group story data for transfer: request shapes for creating and
 * updating a story, its music, its default voices and voice samples, and result shapes for
 * creation, moderation, story details, audio versions, removed voices and pronunciations. None of
 * them hold logic, so any checking of values happens wherever they are consumed.
 */
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Wraps a Story entity with three optional collections that default to null, so readers must check
/// for null rather than assume an empty list. Each audition option tuple pairs the option's id and
/// text with the id, title and content of the node it leads to.
/// </summary>
public record StoryBundle(
    Story Story,
    IEnumerable<(int AuditionOptionId, string AuditionOptionText, int TargetNodeId, string TargetNodeTitle, string TargetNodeContent)>? AuditionOptions = null,
    IEnumerable<StoryAudio>? StoryAudios = null,
    IEnumerable<StoryAudioSegment>? StoryAudioChunks = null);

public record StoryMapNodeDto(
    int NodeId,
    string NodeTitle,
    int SiblingIndex,
    bool IsEnding,
    string? EndingMood);

/// <summary>
/// Success and StatusCode are separate values with no rule linking them here, and Slug stays null
/// unless a caller supplies it.
/// </summary>
public record StoryCreateResult(bool Success, int StatusCode, string? Slug = null);

public record StoryModerationResult(
    int StoryId,
    string Title,
    string? Summary,
    string? Theme,
    string? AuthorNotes,
    bool IsActive,
    IReadOnlyList<StoryModerationNodeDto> Nodes);

public record StoryModerationNodeDto(
    int NodeId,
    string NodeTitle,
    bool IsEnding,
    string? EndingLabel,
    string? EndingMood,
    string? MoodCategory,
    string NodeContent);

public record CreateStoryRequest(
    string Title,
    string? Summary = null,
    bool IsPublished = false,
    bool UseAi = false,
    string? Provider = null,
    string? Model = null,
    string? Summary2 = null,
    string? AuthorNotes = null,
    string? Theme = null);

public record StoryDetailsDto(
    int StoryId,
    string Title,
    string Slug,
    string? Summary,
    string? Theme,
    string? AuthorNotes,
    string? Prompt,
    bool IsActive,
    bool IsPublished,
    bool IsPrivate,
    StoryAudioStatus AudioStatus,
    string? MusicAssetId,
    double MusicVolume,
    double? MusicFadeInSeconds,
    double? MusicFadeOutSeconds,
    string? DefaultVoice,
    string? DefaultNarratorDescription,
    string? DefaultCharacterDescription);

/// <summary>
/// Defaults apply to omitted arguments: a caller that leaves out IsActive gets true, and one that
/// leaves out MusicVolume gets 0.2 rather than 0.
/// </summary>
public record UpdateStoryRequest(
    string Title,
    string? Summary = null,
    bool IsActive = true,
    bool IsPublished = false,
    bool IsPrivate = false,
    string? AuthorNotes = null,
    string? Theme = null,
    string? MusicAssetId = null,
    double MusicVolume = 0.2,
    double? MusicFadeInSeconds = null,
    double? MusicFadeOutSeconds = null,
    string? DefaultVoice = null,
    string? DefaultNarratorDescription = null,
    string? DefaultCharacterDescription = null);

/// <summary>
/// Unlike UpdateStoryRequest, MusicVolume has no default here, so every caller must pass it.
/// </summary>
public record UpdateStoryMusicRequest(
    string? MusicAssetId,
    double MusicVolume,
    double? MusicFadeInSeconds = null,
    double? MusicFadeOutSeconds = null);

public record UpdateStoryDefaultVoicesRequest(
    string? DefaultVoice = null,
    string? DefaultNarratorDescription = null,
    string? DefaultCharacterDescription = null);

/// <summary>
/// Provider falls back to AzureSpeech when not given, and StoryId may be null.
/// </summary>
public record SynthesizeVoiceSampleRequest(
    string Name,
    string Text,
    StoryAudioProvider Provider = StoryAudioProvider.AzureSpeech,
    string? Model = null,
    string? Language = null,
    int? StoryId = null);

public record AudioVersionDto(
    int AudioId,
    int Version,
    string VoiceName,
    StoryAudioProvider Provider,
    string Model,
    StoryAudioStatus Status,
    bool IsActive,
    DateTime CreatedUtc,
    double DurationSeconds);

public sealed record AudioVersionCreateResult(
    bool Success,
    int StatusCode,
    int? AudioId,
    int? Version);

public record RemovedElevenLabsVoiceDto(
    string VoiceId,
    DateTime RemovedAtUtc,
    int AffectedStoryCount);

public record StoryPronunciationDto(string Token, string? Ipa = null, string? Replacement = null);
/// <summary>
/// MaxEntries travels alongside the entries as a separate number; nothing in this record limits the
/// length of Entries.
/// </summary>
public record StoryPronunciationsDto(IReadOnlyList<StoryPronunciationDto> Entries, int MaxEntries);
