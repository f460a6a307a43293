namespace GarreLor.App.Shared.Services.Offline;

/// <summary>Outcome of one draft in a sync pass.</summary>
/// <param name="LocalDraftId">The local copy the pass looked at.</param>
/// <param name="ServerDraftId">The server row it now corresponds to (null when there is none).</param>
/// <param name="Outcome">What happened.</param>
/// <param name="SourceServerDraftId">For <see cref="DraftSyncOutcome.Conflicted"/> only — the book the local copy was diverged from.</param>
/// <param name="UnappliedChapterCount">
/// Chapter edits that could not be saved this pass when the metadata push otherwise
/// succeeded.
/// </param>
/// <param name="StoryDetailsNotApplied">
/// A local metadata edit that was not saved this pass.
/// </param>
public sealed record DraftSyncItem(
    int LocalDraftId,
    int? ServerDraftId,
    DraftSyncOutcome Outcome,
    int? SourceServerDraftId = null,
    int UnappliedChapterCount = 0,
    bool StoryDetailsNotApplied = false);
