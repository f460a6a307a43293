namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// The summary of one sync run, for logging and UI status text.
/// </summary>
public sealed record DraftSyncReport(IReadOnlyList<DraftSyncItem> Items)
{
    /// <summary>Whether any draft ended up as a conflicted copy.</summary>
    public bool AnyConflicts => Items.Any(i => i.Outcome == DraftSyncOutcome.Conflicted);

    /// <summary>
    /// Whether any draft failed to sync this pass.
    /// </summary>
    public bool AnyFailures => Items.Any(i => i.Outcome == DraftSyncOutcome.Failed);

    /// <summary>
    /// Whether any push left chapter bodies (or story details) not saved this pass.
    /// </summary>
    public bool AnyUnappliedEdits =>
        Items.Any(i => i.UnappliedChapterCount > 0 || i.StoryDetailsNotApplied);
}
