/*
 * Results of saving a chapter, including redirection to an existing draft.
 */
namespace GarreLor.App.Shared.Services;

public enum ChapterSaveOutcome
{
    Saved,
    RedirectedToExistingDraft,
    Failed,
}
