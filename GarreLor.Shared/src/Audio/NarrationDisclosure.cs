using GarreLor.Domain.Entities;

namespace GarreLor.Shared.Audio;

/// <summary>
/// Which narrations must be labelled as a synthetic (AI) voice where they play.
/// </summary>
public static class NarrationDisclosure
{
    /// <summary>
    /// Every provider voices the text synthetically except <see cref="StoryAudioProvider.Professional"/>,
    /// a recording by a human narrator.
    /// </summary>
    public static bool RequiresSyntheticVoiceDisclosure(StoryAudioProvider provider) =>
        provider != StoryAudioProvider.Professional;
}
