namespace GarreLor.Shared.Messaging;

/// <summary>
/// Queue message for a single <b>chapter</b> audio job.
///
/// <para>
/// All properties are <c>init</c>-only — the receiver constructs a one-off
/// instance and never mutates it.
/// </para>
/// </summary>
/// <param name="StoryId">The story the chapter belongs to.</param>
/// <param name="StoryAudioId">The <c>StoryAudios</c> row this message drives.</param>
/// <param name="ChapterId">The specific chapter to narrate.</param>
/// <param name="OrderIndex">The chapter's narration order.</param>
/// <param name="VoiceName">The narrator voice the job was started for.</param>
/// <param name="Language">The language the job was started for.</param>
/// <param name="Provider">Narration provider; defaults to
/// <see cref="GarreLor.Domain.Entities.StoryAudioProvider.AzureSpeech"/>.</param>
/// <param name="Model">Provider model id, or <c>null</c>.</param>
/// <param name="SharedVoiceUsageId">Target <c>SharedVoiceUsages.Id</c>, or
/// <c>null</c>.</param>
/// <param name="PersonalNarrationId">Target <c>PersonalNarrations.Id</c>, or
/// <c>null</c>.</param>
/// <param name="GapFill">Marks the job as gap-fill work.</param>
public record AudioChapterMessage(
    int StoryId,
    int StoryAudioId,
    int ChapterId,
    int OrderIndex,
    string VoiceName,
    string Language,
    GarreLor.Domain.Entities.StoryAudioProvider Provider = GarreLor.Domain.Entities.StoryAudioProvider.AzureSpeech,
    string? Model = null,
    int? SharedVoiceUsageId = null,
    int? PersonalNarrationId = null,
    bool GapFill = false);
