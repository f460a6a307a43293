namespace GarreLor.Domain.Entities;

/// <summary>Who deleted a story.</summary>
public enum StoryDeletionActor
{
}
