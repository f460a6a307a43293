using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Narration voice listing; Provider defaults to Azure Speech when not given, and PreviewUrl and
/// Description may be null.
/// </summary>
public record VoiceDto(
    string ShortName,
    string DisplayName,
    string Locale,
    string Gender,
    bool IsHd,
    StoryAudioProvider Provider = StoryAudioProvider.AzureSpeech,
    string? PreviewUrl = null,
    string? Description = null
);

/// <summary>
/// Response payload for starting a story conversation session.
/// Holds the signed WebSocket URL + dynamic variables the client needs to
/// open the ElevenLabs Conversational AI session.
/// </summary>
public class AssistantSessionDto
{
    /// <summary>Signed ElevenLabs WebSocket URL.</summary>
    public string SignedUrl { get; set; } = string.Empty;

    /// <summary>
    /// Session mode echoed back so the client knows how to interpret
    /// <see cref="DynamicVariables"/>.
    /// </summary>
    public string Mode { get; set; } = "chat";

    /// <summary>
    /// Dynamic variables the client passes back into
    /// <c>conversation_initiation_client_data</c>. Always non-null.
    /// </summary>
    public Dictionary<string, string> DynamicVariables { get; set; } = new();

    /// <summary>
    /// Hint to the client UI: how many anonymous conversations the caller
    /// has left, when applicable.
    /// </summary>
    public int? RemainingAnonymousConversations { get; set; }

    /// <summary>True when the caller has hit the anonymous conversation cap.</summary>
    public bool LimitReached { get; set; }
}
