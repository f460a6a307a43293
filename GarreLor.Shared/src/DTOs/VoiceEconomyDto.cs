namespace GarreLor.Shared.DTOs;

/// <summary>
/// Captures the user's current voice economy state for the narration panel.
/// Lets the frontend compute "do you have free clone budget left?" without
/// hard-coding the seed values into the client.
/// </summary>
/// <param name="ExtraVoiceCloneCost">Cost charged for every saved clone beyond FreeVoiceClones.</param>
/// <param name="MaxVoicesPerUser">Hard cap on saved UserVoice rows per user.</param>
/// <param name="FreeVoiceClones">Slot count where Voice Cloning is free.</param>
/// <param name="CurrentVoiceCount">How many active saved clones the user has right now.</param>
public record VoiceEconomyDto(
    int ExtraVoiceCloneCost,
    int MaxVoicesPerUser,
    int FreeVoiceClones,
    int CurrentVoiceCount);
