namespace GarreLor.Domain.Entities;

/// <summary>Render state of one narration segment.</summary>
public enum StoryAudioSegmentStatus
{
}
