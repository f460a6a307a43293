namespace GarreLor.Domain.Entities;

/// <summary>Render state of one narration track.</summary>
public enum StoryAudioTrackStatus
{
    GeneratingSsml,
    Rendering,
    Ready,
    Ok,
    Failed,
}
