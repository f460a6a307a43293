namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

/// <summary>
/// Typed outcomes of <c>IBlgSocialShareDraftService.ApproveAsync</c> — approval and publish
/// happen in one step.
/// </summary>
public sealed record BlgSocialShareDraftApproveResult(
    BlgSocialShareDraftApproveOutcome Outcome, string? ExternalPostId = null, string? FailureReason = null);

public enum BlgSocialShareDraftApproveOutcome
{
    /// <summary>
    /// Ok carries ExternalPostId; the failure outcomes carry FailureReason instead.
    /// </summary>
    Ok,
    /// <summary>
    /// The draft id matched nothing, as opposed to a draft that exists in the wrong state.
    /// </summary>
    NotFound,
    /// <summary>The draft is not Pending — approve/reject race, or a re-tap on an already-decided draft.</summary>
    InvalidState,
    /// <summary>No approver identity in the calling HttpContext at all.</summary>
    AuthRequired,
    /// <summary>Approval rejected by application rule.</summary>
    Forbidden,
    /// <summary>Provider live-preview unavailable; draft stays Pending.</summary>
    ProviderError,
    /// <summary>Publish failed after approval committed.</summary>
    PublishFailed,
}
