namespace GarreLor.Domain.Entities;

/// <summary>Final resolution of a personal narration attempt.</summary>
public enum PersonalNarrationOutcome
{
}
