namespace GarreLor.Shared.DTOs;

/// <summary>
/// One curated promo clip from the AlletorSpeaker sample catalog. <paramref name="AudioUrl"/> is an absolute URL
/// pointing at the public clip on the dev admin's tunnel; the browser plays it via <c>new Audio(url)</c> /
/// <c>HTMLAudioElement.play()</c> in the Blazor Server WASM-less client (no CORS preflight needed for media).
/// </summary>
/// <param name="Id">Stable clip id; echoed back to <c>POST /api/speaker/speak?sampleId=...</c>.</param>
/// <param name="Title">Human-readable label shown on the picker tile.</param>
/// <param name="Language">Language tag of the clip — one of "arabic", "english", "french".</param>
/// <param name="AudioUrl">Absolute URL the browser can stream the audio from.</param>
/// <param name="DurationSeconds">Approximate clip duration in seconds, used to pre-size the player UI.</param>
public record SpeakerSampleDto(int Id, string Title, string Language, string AudioUrl, double DurationSeconds);
