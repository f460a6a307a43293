using GarreLor.Shared.DTOs.BabyLoveGrowth;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Outcome of an explicit BLG publish. Published carries the server's result (which may be null
/// when the body was empty); a failure carries the server's reason when it gave one.
/// </summary>
public sealed record BlgArticlePublishResult(
    BlgArticlePublishOutcome Outcome,
    BlgPublishResultDto? Published,
    string? FailureReason);

public enum BlgArticlePublishOutcome
{
    Unknown,
    Published,
    NotApproved,
    NotFound,
    PublishInProgress,
    ContentChangedSinceReview,
    AlreadyPublished,
    TranslationGuardrailBlocked,
    ImageIngestFailed,
    PublishFailed,
    TranslationFailed,
    PublisherNotConfigured,
}

/// <summary>How a moderator's approve/reject decision on a BLG article ended.</summary>
public enum BlgArticleDecisionOutcome
{
    Unknown,
    Success,
    ReviewedContentHashRequired,
    BlockingFindingUnresolved,
    NotFound,
    AlreadyPublished,
    PublishInProgress,
    ReviewedContentStale,
}
