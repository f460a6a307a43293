namespace GarreLor.Shared.Speech;

/// <summary>Single owner of the ElevenLabs TTS request contract shapes — URLs and payloads are built
/// via these helpers so identical requests cannot drift between callers.</summary>
public static class ElevenLabsTtsRequest
{
    /// <summary>Default model; it accepts previous_text/next_text prosody context.</summary>
    public const string DefaultModel = "eleven_multilingual_v2";

    /// <summary>eleven_v3 rejects previous_text/next_text with a fatal 400 — it must never receive them.</summary>
    public const string ElevenV3Model = "eleven_v3";

    public const string DefaultOutputFormat = "mp3_44100_192";

    /// <summary>The exact `voice_settings` object every ElevenLabs TTS request sends — stability 0.5,
    /// similarity_boost 0.75,
    /// style 0.0, use_speaker_boost true.</summary>
    public static object VoiceSettings => new { stability = 0.5, similarity_boost = 0.75, style = 0.0, use_speaker_boost = true };

    /// <summary>
    /// Neither voiceId nor outputFormat is escaped, so both must already be URL-safe.
    /// </summary>
    public static string Url(string voiceId, string outputFormat)
        => "https://api.elevenlabs.io/v1/text-to-speech/" + voiceId + "?output_format=" + outputFormat;

    public static string RelativeUrl(string voiceId, string outputFormat)
        => "v1/text-to-speech/" + voiceId + "?output_format=" + outputFormat;

    /// <summary>Builds the ElevenLabs TTS request payload. previous_text/next_text are omitted for
    /// eleven_v3 (which rejects them); for every other model they're included when non-empty.
    /// language_code is included only for eleven_turbo_v2_5/eleven_flash_v2_5 when a language is given.
    /// Keys are inserted in a fixed order.</summary>
    public static Dictionary<string, object?> BuildPayload(string text, string? model = null, string? previousText = null, string? nextText = null, string? language = null)
    {
        // Whitespace-only model falls back to the default, the same rule SupportsContextText
        // applies.
        string resolvedModel = string.IsNullOrWhiteSpace(model) ? DefaultModel : model;
        Dictionary<string, object?> payload = new()
        {
            ["text"] = text,
            ["model_id"] = resolvedModel,
            ["voice_settings"] = VoiceSettings,
        };
        // Case-insensitive, matching SupportsContextText, so any casing of eleven_v3 never
        // receives context text.
        if (!string.Equals(resolvedModel, ElevenV3Model, StringComparison.OrdinalIgnoreCase))
        {
            if (!string.IsNullOrEmpty(previousText))
            {
                payload["previous_text"] = previousText;
            }

            if (!string.IsNullOrEmpty(nextText))
            {
                payload["next_text"] = nextText;
            }
        }

        // language_code is sent only for eleven_turbo_v2_5/eleven_flash_v2_5.
        if ((resolvedModel == "eleven_turbo_v2_5" || resolvedModel == "eleven_flash_v2_5") && !string.IsNullOrWhiteSpace(language))
        {
            payload["language_code"] = language;
        }

        return payload;
    }

    /// <summary>True unless the (defaulted) model is eleven_v3, which rejects
    /// previous_text/next_text. Null/whitespace input is treated as the default model.</summary>
    public static bool SupportsContextText(string? model)
        => !string.Equals(string.IsNullOrWhiteSpace(model) ? DefaultModel : model, ElevenV3Model, StringComparison.OrdinalIgnoreCase);
}
