namespace GarreLor.Shared.Messaging;

/// <summary>
/// Queue message for a full-<b>story</b> audio job. When
/// <see cref="GapFillChapterIds"/> is set, only those chapters are meant to be
/// narrated.
/// </summary>
public record AudioGenerationMessage(
    int StoryId,
    int StoryAudioId,
    string VoiceName,
    string Language,
    GarreLor.Domain.Entities.StoryAudioProvider Provider = GarreLor.Domain.Entities.StoryAudioProvider.AzureSpeech,
    string? Model = null,
    int? SharedVoiceUsageId = null,
    int? PersonalNarrationId = null,
    IReadOnlyList<int>? GapFillChapterIds = null);
