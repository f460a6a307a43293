namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

public class BlgTranslationReattachResultDto
{
    public string? Language { get; set; }
    public string? TranslationSlug { get; set; }
}

public sealed record BlgArticleTranslationReattachResult(
    BlgArticleTranslationReattachOutcome Outcome, BlgTranslationReattachResultDto? Result = null, string? FailureReason = null);

public enum BlgArticleTranslationReattachOutcome
{
    Ok,
    NotFound,
    /// <summary>The article exists but has no stored translation for that language.</summary>
    NoTranslation,
    /// <summary>The translation is plan-only (no SlugTranslations row yet) — republish first.</summary>
    PlanOnly,
    /// <summary>
    /// The stored translation's language does not match the one requested.
    /// </summary>
    WrongLanguage,
    Conflict, // multiple non-terminal articles for the parent
    Failed,
    // The client's finer outcomes, read from the server's status and error code.
    Unknown,
    Reattached,
    NotPublished,
    NoPostnomicPost,
    TranslationAlreadyAttached,
    ContentChangedSinceReview,
    TranslationGuardrailBlocked,
    TranslationFailed,
    TranslationAttachFailed,
    PublisherNotConfigured,
}
