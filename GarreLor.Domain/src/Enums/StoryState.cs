namespace GarreLor.Domain.Enums;

/// <summary>
/// State of a story's work; Imported marks a story taken in from an outside source and not yet
/// published here.
/// </summary>
public enum StoryState
{
    Imported,
}
