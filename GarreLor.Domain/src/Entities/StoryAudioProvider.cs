namespace GarreLor.Domain.Entities;

/// <summary>Voice provider of a story narration.</summary>
public enum StoryAudioProvider
{
    AzureSpeech,
    Azure,
    AzureTts,
    ElevenLabs,
    OpenAI,
    LegacyPublicVoice,
    Professional,
    System,
    Vast,
}
