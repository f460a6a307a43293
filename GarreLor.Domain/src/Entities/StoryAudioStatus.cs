namespace GarreLor.Domain.Entities;

/// <summary>Generation state of a story narration.</summary>
public enum StoryAudioStatus
{
    Pending,
    Generating,
    Processing,
    Ready,
    Available,
    Completed,
    Failed,
}
