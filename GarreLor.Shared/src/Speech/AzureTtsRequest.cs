namespace GarreLor.Shared.Speech;

/// <summary>Single owner of the Azure TTS request contract shapes: endpoint URL, SSML content type and
/// output format.</summary>
public static class AzureTtsRequest
{
    /// <summary>MP3 output requested from Azure TTS: 48 kHz, 192 kbit/s, mono.</summary>
    public const string OutputFormat = "audio-48khz-192kbitrate-mono-mp3";

    public const string SsmlContentType = "application/ssml+xml";

    /// <summary>
    /// The region is spliced into the host name as given, so it must be a bare region identifier
    /// such as VerifiedRegion.
    /// </summary>
    public static string Url(string region)
        => "https://" + region + ".tts.speech.microsoft.com/cognitiveservices/v1";
}
