namespace GarreLor.Shared.DTOs;

/// <summary>
/// Success false with a populated Errors map means the request failed validation; the audio fields
/// report a separate side effect, so AudioEnqueued can be false and AudioError null even when
/// Success is true. HeldForReview, AlreadyPublished and TakenOffline are init-only flags outside
/// the constructor, so each defaults to false unless the producer sets it explicitly.
/// </summary>
public record PublishResultDto(
    bool Success,
    IReadOnlyDictionary<string, string> Errors,
    bool AudioEnqueued = false,
    string? AudioError = null)
{
    /// <summary>
    /// True when the story was held for author review (Scheduled Today)
    /// rather than published live. Mirrors StoryStatus.PendingReview.
    /// </summary>
    public bool HeldForReview { get; init; }

    /// <summary>
    /// True when the story was ALREADY Published and a repeat publish
    /// request was deliberately ignored (client holds a stale editor).
    /// Success is
    /// deliberately false: the transition did NOT happen and the caller
    /// MUST refresh, not celebrate. Distinct from the Submitted-to-
    /// Approved TransitionStory no-op (which is an idempotent success
    /// and leaves this false).
    /// </summary>
    public bool AlreadyPublished { get; init; }

    /// <summary>
    /// True when the story was already Published and the request was an
    /// OFFLINE (to Draft/Submitted/PendingReview/Approved) operation on
    /// it: taking a
    /// published story offline is FORBIDDEN — only re-publish (to
    /// Published) or its offline edit path is allowed. Deliberately
    /// SEPARATE from AlreadyPublished (which means "repeat publish
    /// attempt ignored, re-pull and retry as an edit") so the client
    /// renders a distinct "can't take a published story offline"
    /// notice instead of the misleading same-story navigate-to-editor.
    /// Success is deliberately false and the (still Published) row is
    /// returned unchanged; no state transition happened.
    /// </summary>
    public bool TakenOffline { get; init; }
}
