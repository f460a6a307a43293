using GarreLor.Shared.DTOs;

namespace GarreLor.Shared.Messaging;

/// <summary>
/// Describes one voice to clone for an author; NarrateAfterClone optionally chains a narration onto
/// a successful clone.
/// </summary>
public record VoiceCloneMessage(int AuthorVoiceId, int AuthorId, string VoiceName, string Language)
{
    /// <summary>
    /// Optional continuation: describes the narration to start for a story
    /// once the clone succeeds. Null when the clone should not be followed by
    /// narration.
    /// </summary>
    public NarrationContinuation? NarrateAfterClone { get; init; }
}
