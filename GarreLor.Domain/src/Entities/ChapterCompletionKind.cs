namespace GarreLor.Domain.Entities;

/// <summary>How a chapter counted as completed.</summary>
public enum ChapterCompletionKind
{
}
