namespace GarreLor.Domain.Entities.Social;

/// <summary>
/// BLG social-draft approval state.
///
/// PendingApproval — draft created, awaiting approval.
/// Approved — the approval gate has been cleared.
/// Posted — the draft was published.
/// Dismissed — the draft was dismissed; never posts.
/// Failed — publishing failed.
/// </summary>
public enum BlgSocialDraftStatus
{
    /// <summary>
    /// Numeric values are the stored form; append new states rather than renumbering existing ones.
    /// </summary>
    PendingApproval = 0,
    Approved = 1,
    Posted = 2,
    Dismissed = 3,
    Failed = 4,
}
