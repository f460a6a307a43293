namespace GarreLor.Shared.DTOs;

/// <summary>
/// Narration state of one instalment (chapter) of a narrated serial story.
/// </summary>
public enum ChapterNarrationStatus
{
    NotNarrated,
    Generating,
    Narrated,
    Failed,
    Unavailable,
}
