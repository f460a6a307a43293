namespace GarreLor.Domain.Entities;

/// <summary>What a writing prompt was built from.</summary>
public enum WritingPromptSourceKind
{
    CuratedReleaseBuild,
}
