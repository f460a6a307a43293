namespace GarreLor.Domain.Entities;

/// <summary>
/// A default ElevenLabs voice that has been taken off the library, recorded so the
/// unused-voice alert job remembers having seen it there.
///
/// ElevenLabs' user record carries a last-access time per shared voice only while
/// that voice is in the library, so removal leaves no ElevenLabs event behind.
/// Without this row the job could not tell a removed voice apart from one that is
/// merely unused, and the alert would stay permanently true — standing noise that
/// teaches operators to ignore the next real one.
/// </summary>
public class RemovedElevenLabsVoice : BaseEntity
{
    /// <summary>The voice's id at the time it left the library.</summary>
    public string VoiceId { get; set; } = string.Empty;

    /// <summary>When the removal was recorded.</summary>
    public DateTime RemovedAtUtc { get; set; }
}
