using GarreLor.Shared.DTOs.BabyLoveGrowth;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Result of an article-detail load — the article DTO plus the load outcome,
/// bundled in ONE type so the two can never drift apart.
/// </summary>
/// <param name="Article">
/// Article DTO — set only for <see cref="BlgArticleDetailOutcome.Loaded"/>;
/// <c>null</c> for the other outcomes.
/// </param>
/// <param name="Outcome">Load outcome of this result.</param>
public readonly record struct BlgArticleDetailResult(BlgArticleDetailDto? Article, BlgArticleDetailOutcome Outcome)
{
    /// <summary><see cref="BlgArticleDetailOutcome.Loaded"/> result for the given DTO.</summary>
    public static BlgArticleDetailResult Loaded(BlgArticleDetailDto article) =>
        new(article, BlgArticleDetailOutcome.Loaded);

    /// <summary>
    /// The article is not staged; the result carries no article.
    /// </summary>
    public static BlgArticleDetailResult NotStaged { get; } =
        new(null, BlgArticleDetailOutcome.NotStaged);

    /// <summary>
    /// Loading the article failed; the result carries no article.
    /// </summary>
    public static BlgArticleDetailResult LoadFailed { get; } =
        new(null, BlgArticleDetailOutcome.LoadFailed);
}
