using GarreLor.Domain.Entities;
using GarreLor.Shared.DTOs;

namespace GarreLor.Shared.Messaging;

/// <summary>
/// What <see cref="VoiceCloneMessage"/> carries for the voice-clone → narration
/// continuation. Embedded directly in the message rather than published
/// downstream over a separate event channel.
///
/// Populated by publishers that want a voice's readiness to immediately drive
/// narration of the story that owns it; null when no continuation is wanted.
/// </summary>
public sealed record NarrationContinuation(
    int StoryId,
    int AuthorId,
    string Language,
    StoryAudioProvider Provider,
    string Model);
