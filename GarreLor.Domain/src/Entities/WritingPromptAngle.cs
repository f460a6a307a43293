namespace GarreLor.Domain.Entities;

/// <summary>Angle a writing prompt takes on its source.</summary>
public enum WritingPromptAngle
{
}
