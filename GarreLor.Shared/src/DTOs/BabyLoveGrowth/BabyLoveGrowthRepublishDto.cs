namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

public class BlgRepublishResultDto
{
    /// <summary>
    /// Null unless the outcome is Ok; this DTO only travels inside an Ok result.
    /// </summary>
    public string? PublishedUrl { get; set; }
    public string? PostnomicPostId { get; set; }
    public string? TranslationSlug { get; set; }
    /// <summary>
    /// The moment the regenerated content row was written, not when the article first went live.
    /// </summary>
    public DateTime RepublishedAt { get; set; }
}

/// <summary>
/// Result of the one-article fresh-review republish. Ok carries the regenerated
/// content row's identity (<see cref="BlgRepublishResultDto"/>).
/// </summary>
public sealed record BlgArticleRepublishResult(
    BlgArticleRepublishOutcome Outcome, BlgRepublishResultDto? Result = null, string? FailureReason = null);

/// <summary>
/// Typed outcomes of the one-article fresh-review republish.
/// </summary>
public enum BlgArticleRepublishOutcome
{
    Ok,
    NotFound,
    NotReady,
    /// <summary>
    /// Distinct from NotReady: the content is there, but a fresh operator review must happen before
    /// republishing.
    /// </summary>
    ReviewRequired,
    /// <summary>
    /// Another article or content row blocks this one; retrying unchanged will not help.
    /// </summary>
    Conflict,
    Failed,
    // The client's finer outcomes, read from the server's status and error code.
    Unknown,
    Republished,
    NotPublished,
    NoPostnomicPost,
    ContentChangedSinceReview,
    TranslationGuardrailBlocked,
    ImageIngestFailed,
    TranslationFailed,
    RepublishFailed,
    PublisherNotConfigured,
}
