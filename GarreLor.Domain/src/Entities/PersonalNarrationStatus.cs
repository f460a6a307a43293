namespace GarreLor.Domain.Entities;

/// <summary>Progress of a personal narration attempt.</summary>
public enum PersonalNarrationStatus
{
}
