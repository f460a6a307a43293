namespace GarreLor.App.Shared.Services;

/// <summary>
/// Result of saving a chapter revision. Distinguishes a genuine save (and the chapter to navigate back to)
/// from the redirect to an already-open draft, and from a failed save.
/// </summary>
public readonly record struct ChapterSaveResult(ChapterSaveOutcome Outcome, int StoryId, int ChapterId)
{
    /// <summary>
    /// A redirect to an existing draft is not a success, so callers must check Outcome to tell it
    /// apart from failure.
    /// </summary>
    public bool Success => Outcome == ChapterSaveOutcome.Saved;

    public static ChapterSaveResult Saved(int storyId, int chapterId) => new(ChapterSaveOutcome.Saved, storyId, chapterId);

    public static ChapterSaveResult RedirectedToExistingDraft(int storyId, int chapterId) =>
        new(ChapterSaveOutcome.RedirectedToExistingDraft, storyId, chapterId);

    /// <summary>
    /// Failed carries zero for both ids, so neither id points to a real chapter.
    /// </summary>
    public static readonly ChapterSaveResult Failed = new(ChapterSaveOutcome.Failed, 0, 0);
}
