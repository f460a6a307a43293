namespace GarreLor.Shared.DTOs;

/// <summary>
/// Body for <c>POST /api/stories/{slug}/audio</c> — asks the server to generate
/// narration for a story's full text with a given provider/voice/model.
///
/// <para>
/// <paramref name="Provider"/> is <b>required</b>.
/// </para>
///
/// <para>
/// <paramref name="VoiceName"/> is the provider's voice identifier (ElevenLabs
/// voice id, Google chirp voice slug, etc.).
/// </para>
///
/// <para>
/// <paramref name="Model"/> is optional; the server resolves the provider's
/// configured default when omitted.
/// </para>
///
/// <para>
/// <paramref name="IdempotencyKey"/> is a client-generated GUID that uniquely
/// identifies this logical "create version" action. A retried POST with the
/// same key returns the already-created version instead of generating a duplicate.
/// </para>
/// </summary>
public sealed record CreateAudioVersionRequest(
    string VoiceName,
    GarreLor.Domain.Entities.StoryAudioProvider Provider,
    string? Model,
    string? IdempotencyKey);
